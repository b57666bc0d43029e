namespace Briteto
{
	/// <summary>
	/// Raised by a sender (a screen, a button...) to whoever listens; the sender's MessageHash says what it communicates.
	/// </summary>
	public delegate void OnBritetoMessageEventReceived(IBritetoMessageSender sender);

	public interface IBritetoMessageSender
	{
		event OnBritetoMessageEventReceived OnBritetoMessageEventReceived;

		int MessageHash { get; }
	}

	public interface IBritetoMessageReceiver
	{
		void ReceiveBritetoMessageEvent(IBritetoMessageSender sender);
	}

	/// <summary>
	/// An element a screen group can address by id (hashed name).
	/// </summary>
	public interface IBritetoElementId
	{
		int ElementIdHash { get; }

		void SetElementId(string newElementId);

		void SetElementIdHash(int newElementIdHash);
	}
}
