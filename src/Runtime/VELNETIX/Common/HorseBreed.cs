namespace Briteto.VELNETIX
{
	/// <summary>
	/// Enumeration defining the horse breed
	/// </summary>
	public enum HorseBreed
	{
		Unknown = 0, 
	
		Arabian = 1,
		QuarterHorse = 2,
		Thoroughbred = 3, 
		Mix = 4, 
	}
}
