namespace Briteto.VELNETIX
{
	/// <summary>
	/// Enumeration that defines the horse gender
	/// </summary>
	public enum HorseGender
	{
		Unknown = 0,

		Stallion = 1,
		Gelding = 2,
		Rig = 3,
		
		Colt = 4,
		Mare = 5,

		SpayedMare = 6,
		Filly = 7
	}
}
