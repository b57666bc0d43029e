// Stand-in for the EasyLayout component of UIWidgets: keeps its settings; nothing is laid out.
using UnityEngine;

namespace EasyLayout
{
	public enum Stackings
	{
		Left = 0,
		Down,
	}

	public class EasyLayout : MonoBehaviour
	{
		public Stackings Stacking = Stackings.Left;
		public Vector2 Spacing = Vector2.zero;
		public float MarginTop;
		public int MaxColumns;

		// No layout is computed: rect values stay as they are set, as in the Unity stand-in.
		public void UpdateLayout() { }
	}
}
