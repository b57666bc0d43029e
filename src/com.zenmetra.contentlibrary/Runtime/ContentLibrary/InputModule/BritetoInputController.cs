namespace Briteto.ContentLibrary.InputModule
{
	/// <summary>
	/// The input an actor's brain acts on, set by a human player (BritetoInputManager.HumanPossess) or by AI.
	/// </summary>
	public class BritetoInputController : BritetoBehaviour
	{
		public BritetoActor controllingActor;
	}
}
