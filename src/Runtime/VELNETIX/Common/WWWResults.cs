/*
 * Groups three result enums for web calls under one static class. In Basic, True and False sit at
 * 10 and 11, apart from the statuses 0 to 3.
 */
namespace Briteto.VELNETIX
{
	public static class WebResults
	{
		public enum Basic
		{
			NotSet = 0,
			Failed,
			Successful,
			HasData,
			True = 10,
			False = 11
		}

		public enum RegisterNewUserResult
		{
			/// <summary>
			/// Successful is zero here, whereas zero in Basic means NotSet.
			/// </summary>
			Successful,
			EmailInUse,
			Failed,
			RegistrationDisabled
		}

		public enum LoginResult
		{
			Successful, 
			RequiresEmailConfirmation,
			IncorrectDetails,
			AccountDisabled,
			PasswordRequired,
            Failed
		}
	}
}
