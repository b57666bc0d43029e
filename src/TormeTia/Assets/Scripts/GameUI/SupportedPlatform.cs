using System;

namespace Briteto.VELNETIX
{
    [Flags]
    public enum SupportedPlatform
    {
        IOS = 1 << 0,
        Android = 1 << 1,
        Windows = 1 << 2,
        OSX = 1 << 3
    }

    public static class SupportedPlatformExtensions
    {
        // The platform this build is for, from the build's platform define (none: no exclusive platform)
        private const SupportedPlatform CurrentPlatform =
#if UNITY_IOS
            SupportedPlatform.IOS;
#elif UNITY_ANDROID
            SupportedPlatform.Android;
#elif UNITY_STANDALONE_WIN
            SupportedPlatform.Windows;
#elif UNITY_STANDALONE_OSX
            SupportedPlatform.OSX;
#else
            0;
#endif

        public static bool IsCurrentPlatformSupported(this SupportedPlatform platforms)
        {
            return (platforms & CurrentPlatform) != 0;
        }
    }
}
