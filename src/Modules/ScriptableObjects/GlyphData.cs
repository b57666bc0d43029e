/*
 * Asset type that stores one console controller glyph for UI components to reuse.
 */
using UnityEngine;


namespace Briteto.ContentLibrary.UIModule
{
	[CreateAssetMenu(fileName = "New Glyph.asset", menuName = "Briteto/UI/Create UI Glyph")]
	public class GlyphData : ScriptableObject
	{
		public ConsoleControllerSprite glyph;
	}
}
