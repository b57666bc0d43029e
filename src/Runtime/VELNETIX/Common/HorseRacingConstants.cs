namespace Briteto.VELNETIX
{
	/// <summary>
	/// Static class that contains some useful inline constants that can be referred to in any horse racing script
	/// </summary>
	public static class HorseRacingConstants
	{
		/// <summary>
		/// Expected length of a meeting ID returned from the server
		/// </summary>
		public const int MeetingIDLength = 20; 
    
		/// <summary>
		/// Number of characters in race ID string which form the meeting ID
		/// </summary>
		public const int RaceIDLength = 23; // MeetingIDLength + 2 (separator) + 1 (race number)
	}
}
