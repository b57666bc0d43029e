namespace Briteto.VELNETIX
{
	/// <summary>
	/// Is the user of the application currently registered as a customer of the betting provider
	/// </summary>
	public enum TABIndicator
	{
		Unknown = 0,
		TAB,
		NonTAB,
	}
}
