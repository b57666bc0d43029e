namespace Briteto.ContentLibrary.InputModule
{
	/// <summary>Rewired map categories of the content library.</summary>
	public abstract class CLInputMaps
	{
		public const string UI = "UI";
	}

	/// <summary>Rewired action names of the content library.</summary>
	public abstract class CLInputActions
	{
		public const string UISubmit = "UISubmit";
		public const string UIStart = "UIStart";
		public const string MoveHorizontal = "MoveHorizontal";
		public const string MoveVertical = "MoveVertical";
		public const string Jump = "Jump";
		public const string Pickup = "Pickup";
	}

	public enum PlayerIndexTypes
	{
		Unassigned = -1,
	}
}
