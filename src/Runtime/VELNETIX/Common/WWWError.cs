/*
 * Web request error codes in spaced numeric groups, with None at zero; SessionExpired and
 * GuestDisallowed follow NotAuthenticated as 21 and 22, and InvalidRequestParams is 51.
 */
namespace Briteto.VELNETIX
{
	public enum WWWError
	{
		None = 0,
        NoResponse = 1,

        DownForMaintenance = 10,

        NotAuthenticated = 20,
        SessionExpired,
        GuestDisallowed,

        AccountDisabled = 25,

        ClientUnsupported = 29,

		UnreadableResponse = 40,

        InvalidRequestMessage = 50,
        InvalidRequestParams,

        UnknownServerError = 98,
        UnknownError = 99,
	}
}
