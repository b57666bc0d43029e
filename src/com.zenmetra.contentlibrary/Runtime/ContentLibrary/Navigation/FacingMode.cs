/*
 * Lists five facing modes; Velocity is 0, so the default value.
 */
namespace Briteto.ContentLibrary.Navigation
{
	public enum FacingMode
	{
		Velocity,
		Transform,
		WorldPosition,
		WorldDir,
		Manual,
	}
}
