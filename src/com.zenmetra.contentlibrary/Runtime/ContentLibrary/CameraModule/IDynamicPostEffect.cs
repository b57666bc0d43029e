/*
 * A post effect that can be started, stopped and queried, identified by an int and a string.
 */
namespace Briteto.ContentLibrary.CameraModule
{
	public interface IDynamicPostEffect
	{
		void StartPostEffect();


		void StopPostEffect();



		bool IsActive();



		int NameId
		{
			get;
		}

		string NameStringId
		{
			get;
		}
	}
}
