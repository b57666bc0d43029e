using UnityEngine;

public static class AutoGraphicsDetectManager
{
    public static void AutoDetectGraphicsQuality(int minQuality = 0, int maxQuality = 1000, bool applyExpensiveChanges = true) // expects minQuality <= quality <= maxQuality
    {
        int totalQualityLevels = QualitySettings.names.Length;

        int minRange = Mathf.Min(maxQuality, totalQualityLevels - 1);
        int maxRange = Mathf.Max(minQuality, 0);

        int qualityLevel = Mathf.CeilToInt(minRange / 2.0f);

        if ((SystemInfo.graphicsMemorySize + SystemInfo.systemMemorySize) < 768) // Minimum criteria = 768MB (PS3/360/512RAM/gpu)
        {
            qualityLevel = maxRange;
        }
        if (!SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.Depth))
        {
            qualityLevel = maxRange;
        }

        qualityLevel = Mathf.Min(minRange, qualityLevel);
        qualityLevel = Mathf.Max(maxRange, qualityLevel);

        SetQualityLevel(qualityLevel, applyExpensiveChanges);
        SetFrameRate(qualityLevel, maxRange, minRange);
    }

    public static void SetQualityLevel(int qualityLevel, bool applyExpensiveChanges)
    {
        QualitySettings.SetQualityLevel(qualityLevel, applyExpensiveChanges);
    }

    public static void SetFrameRate(int qualityLevel, int minQuality, int maxQuality, float highEndPercentage = 0.66f) // qualityLevel is between minQuality and maxQuality. high end percentage - the higher percentages, the more likely to get 60fps
    {
        float qualityPercentage = 0;
        if (maxQuality != minQuality)
        {
            qualityPercentage = (qualityLevel - minQuality) / (float)(maxQuality - minQuality); // value = [0,1]
        }
        if (qualityPercentage > highEndPercentage)
        {
            // Try for 60 FPS and fail to 30 FPS
            Application.targetFrameRate = 60;
        }
        else
        {
            // Minimum Must have 30FPS -- Comfort Zone
            Application.targetFrameRate = 30;
        }
    }

    public static void SetSleepTimeOut(int timeOutDuration, bool forceOverrideDeviceSettings = false) // Default device settings are usually enough to keep the game awake
    {
        int sleepTimeOut = Screen.sleepTimeout;

        if (timeOutDuration <= 0) timeOutDuration = SleepTimeout.NeverSleep;

        if (forceOverrideDeviceSettings == false)
        {
            if (sleepTimeOut <= 0) return;

            if (timeOutDuration != SleepTimeout.NeverSleep)
            {
                timeOutDuration = Mathf.Max(sleepTimeOut, timeOutDuration);
            }
        }

        Screen.sleepTimeout = timeOutDuration;
    }

    public static bool IsUnityVersion5Point3AndAbove()
    {
        return true; // no longer supports 5.2 or below
    }
}
