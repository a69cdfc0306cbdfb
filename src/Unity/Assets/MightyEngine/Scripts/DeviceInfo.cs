/*
 * Reports facts about the device. The quality tier is worked out once from the platform and the
 * processor count and then cached. It also tells whether the device is an iPad and gives the
 * screen's safe-area insets, which isIPhoneX uses.
 */
using System;
using UnityEngine;

public static class DeviceInfo
{
    public enum QualityLevel
    {
        ONE,
        LOW,
        MED,
        HIGH
    }

    private static bool hasQuality;
    private static QualityLevel cachedQuality;

    public static QualityLevel deviceQuality
    {
        get
        {
            if (!hasQuality)
            {
                cachedQuality = measureQuality();
                hasQuality = true;
                MDebug.Log("[DeviceInfo] deviceQuality " + cachedQuality);
            }

            return cachedQuality;
        }
    }

    public static bool isIPad()
    {
        if (Application.platform != RuntimePlatform.IPhonePlayer)
        {
            return false;
        }

        return SystemInfo.deviceModel.StartsWith("iPad", StringComparison.OrdinalIgnoreCase);
    }

    public static bool isIPhoneX()
    {
        if (Application.platform != RuntimePlatform.IPhonePlayer || isIPad())
        {
            return false;
        }

        // True for any iOS device other than an iPad whose safe area is smaller than the screen on
        // at least one side.
        return SafeScreenInsetTop > 0f || SafeScreenInsetBottom > 0f || SafeScreenInsetLeft > 0f || SafeScreenInsetRight > 0f;
    }

    public static float SafeScreenInsetLeft
    {
        get { return Mathf.Max(0f, Screen.safeArea.xMin); }
    }

    public static float SafeScreenInsetRight
    {
        get { return Mathf.Max(0f, Screen.width - Screen.safeArea.xMax); }
    }

    public static float SafeScreenInsetTop
    {
        // Unity measures the safe area from the bottom-left, so the top inset is the gap above
        // yMax; e.g. height 2436 with yMax 2392 gives 44 pixels. A negative gap clamps to 0.
        get { return Mathf.Max(0f, Screen.height - Screen.safeArea.yMax); }
    }

    public static float SafeScreenInsetBottom
    {
        get { return Mathf.Max(0f, Screen.safeArea.yMin); }
    }

    private static QualityLevel measureQuality()
    {
        bool isMobile = Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.tvOS;
        if (!isMobile)
        {
            return QualityLevel.HIGH;
        }

        // Mobile tiers by core count: 1 or fewer gives ONE, 2 gives LOW, 3 or 4 gives MED, and 5
        // or more gives HIGH; desktop and all other platforms always get HIGH.
        int processorCount = Environment.ProcessorCount;
        if (processorCount <= 1)
        {
            return QualityLevel.ONE;
        }

        if (processorCount == 2)
        {
            return QualityLevel.LOW;
        }

        if (processorCount <= 4)
        {
            return QualityLevel.MED;
        }

        return QualityLevel.HIGH;
    }
}
