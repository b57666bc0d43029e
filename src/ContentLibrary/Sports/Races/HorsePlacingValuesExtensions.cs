namespace Briteto.VELNETIX
{
	public static class HorsePlacingValuesExtensions
	{
		// Note: We need to keep this in sync with the server, which writes out these string values to the DB.
		public static string ToAbbrevString(this HorsePlacingValues placingValues)
		{
			if ((int)placingValues > 0)
			{
				return ((int)placingValues).ToString();
			}

			var placingResult = "DNF";
			switch (placingValues)
			{
				case HorsePlacingValues.FailedToFinish:
					placingResult = "FF";
					break;

				case HorsePlacingValues.LostRider:
					placingResult = "LR"; 
					break;
				
				case HorsePlacingValues.Fell:
					placingResult = "FL"; 
					break;
				
				case HorsePlacingValues.Disqualified:
					placingResult = "DQ"; 
					break;
				
				case HorsePlacingValues.LeftAtPost:
					placingResult = "NP"; 
					break;
				
				case HorsePlacingValues.BroughtDown:
					placingResult = "BD"; 
					break;
				
				case HorsePlacingValues.RanOff:
					placingResult = "RO"; 
					break;
			}

			return placingResult;
		}
	}
}
