/*
 * Holds pause reasons as static read-only integers, each computed once by calling ToHash on a name
 * string.
 */
namespace Briteto.ContentLibrary
{
    public class PauseReason
    {
        public static readonly int ApplicationSuspended    = "ApplicationSuspended".ToHash();
        public static readonly int PlatformControllerError = "PlatformControllerError".ToHash();
        public static readonly int PlatformNetworkError    = "PlatformNetworkError".ToHash();
        public static readonly int PlatformSaveError       = "PlatformSaveError".ToHash();
        public static readonly int GameGameplay            = "GameGameplay".ToHash();
        /// <summary>
        /// The hashed text spells Cutscene with a lowercase s, unlike the field; the value comes
        /// from that string.
        /// </summary>
        public static readonly int GameCutScene            = "GameCutscene".ToHash();
    }
}
