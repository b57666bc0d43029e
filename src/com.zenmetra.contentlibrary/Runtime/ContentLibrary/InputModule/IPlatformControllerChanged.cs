/*
 * Enumerates controller families, with Default at zero, and declares a callback that receives the
 * new controller type and the index of the player it applies to.
 */
using UnityEngine;
using Rewired;
using Briteto.ContentLibrary.InputModule;
using Briteto.ContentLibrary.Compliance;



namespace Briteto.ContentLibrary.InputModule
{
	public enum PlatformInputControllerType
	{
		Default,
		KeyboardMouse,
		GenericController,
		PlaystationController,
		XboxController,
		SwitchController,
		SwitchJoyConLeftController,
		SwitchJoyConRightController,
		N3DSController,
	}



	public interface IPlaformControllerChanged
	{
		void OnPlatformControllerChanged(PlatformInputControllerType platformControllerType, int playerIndex);
	}
}
