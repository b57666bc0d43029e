/*
 * Integer codes for projectile inputs, 0 to 3, declared as constants so they can serve as switch
 * case labels.
 */
namespace Briteto.ContentLibrary.InputModule
{
	public static class ProjectileInput
	{
		public const int Fire = 0;

		public const int Explode = 1;

		public const int Finish = 2;

		public const int StopAllEffects = 3;
	}
}
