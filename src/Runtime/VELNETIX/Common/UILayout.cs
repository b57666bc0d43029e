/*
 * Five layout choices; Automatic is zero and therefore the enum's default value.
 */
namespace Briteto.VELNETIX
{
	[System.Serializable]
	public enum UILayout
	{
		Automatic = 0,
		LargeLandscape,
		SmallPortrait,
		UpdatedSmallPortrait,
		UpdatedLargeLandscape,
	}
}
