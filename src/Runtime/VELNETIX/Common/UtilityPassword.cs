/*
 * Validates passwords by length alone, rejecting null, empty or shorter than eight characters, so
 * "abcdefg" fails.
 */
namespace Briteto.VELNETIX {
    public static class UtilityPassword {
        public const int MinLength = 8;

        public static bool IsValidPassword(string password) {
            return !string.IsNullOrEmpty(password) && password.Length >= MinLength;
        }
    }


}
