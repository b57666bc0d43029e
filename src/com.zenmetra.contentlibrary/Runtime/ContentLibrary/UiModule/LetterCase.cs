namespace Briteto.ContentLibrary.UIModule
{
	public enum LetterCase
	{
		None,
		Uppercase,
		Lowercase
	}
}
