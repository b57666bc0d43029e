/*
 * Default aliases None at zero, so an unset LetterCase equals both None and Default.
 */
namespace Briteto.ContentLibrary.UIModule
{
	public enum LetterCase
	{
		None,
		Uppercase,
		Lowercase,
		Default = None,
	}
}
