/*
 * Serves settings that are loaded lazily from the Config/Environment text resource as
 * tab-separated key and value lines. Typed getters fall back to a default when a key is missing or
 * unreadable. The dictionary is built on first access. reload drops it so the next access reads
 * the file again, and addEnvironmentValueForKey can add values at run time until then. The class
 * also reports whether the current region is China and which store applies.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class EnvironmentController
{
    private const string settingsResource = "Config/Environment";

    private static Dictionary<string, string> settings;

    private static Dictionary<string, string> environment
    {
        get
        {
            if (settings == null)
            {
                loadSettings();
            }

            return settings;
        }
    }

    private static void loadSettings()
    {
        // Keys ignore case. The dictionary is created before the resource is checked, so a missing
        // file leaves an empty, non-null set that is not retried until reload.
        settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        TextAsset settingsFile = Resources.Load(settingsResource) as TextAsset;
        if (settingsFile == null)
        {
            MDebug.LogError("[EnvironmentController] No settings file at Resources/" + settingsResource);
            return;
        }

        string[] lines = settingsFile.text.Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i].TrimEnd('\r');
            if (line.Trim().Length == 0 || line.TrimStart().StartsWithFast("//"))
            {
                continue;
            }

            int tab = line.IndexOf('\t');
            // tab < 1 rejects both lines with no tab (-1) and lines that start with a tab, which
            // would give an empty key.
            if (tab < 1)
            {
                MDebug.LogWarning("[EnvironmentController] Ignoring settings line " + (i + 1) + ": '" + line + "'");
                continue;
            }

            // Key and value are both trimmed, and a key seen twice keeps its last value; e.g.
            // 'speed<TAB> 12 ' stores speed as '12'.
            settings[line.Substring(0, tab).Trim()] = line.Substring(tab + 1).Trim();
        }

        MDebug.Log("[EnvironmentController] Loaded " + settings.Count + " settings from Resources/" + settingsResource);
    }

    internal static void reload()
    {
        settings = null;
    }

    /// <summary>
    /// Note the argument order: the value comes first. An empty key is ignored. A null value is
    /// stored, and stringForKey then returns its default.
    /// </summary>
    public static void addEnvironmentValueForKey(string value, string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        environment[key] = value;
    }

    private static string rawValue(string key)
    {
        string value;
        if (key != null && environment.TryGetValue(key, out value))
        {
            return value;
        }

        return null;
    }

    public static string stringForKey(string key, string defaultValue = null)
    {
        string value = rawValue(key);
        return value ?? defaultValue;
    }

    public static bool boolForKey(string key, bool defaultValue = false)
    {
        return rawValue(key).parseBool(defaultValue);
    }

    public static int intForKey(string key, int defaultValue = 0)
    {
        return rawValue(key).parseInt(defaultValue);
    }

    public static float floatForKey(string key, float defaultValue = 0f)
    {
        return rawValue(key).parseFloat(defaultValue);
    }

    public static double doubleForKey(string key, double defaultValue = 0.0)
    {
        string value = rawValue(key);
        if (string.IsNullOrEmpty(value))
        {
            return defaultValue;
        }

        double result;
        // Invariant culture is tried first, so '1.5' works everywhere. Current culture is the
        // fallback, so '1,5' parses as 1.5 on a device whose decimal separator is a comma.
        if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
        {
            return result;
        }

        if (double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out result))
        {
            return result;
        }

        return defaultValue;
    }

    public static List<int> intListForKey(string key)
    {
        List<int> values = new List<int>();
        string value = rawValue(key);
        if (string.IsNullOrEmpty(value))
        {
            return values;
        }

        // Numbers may be separated by commas, spaces, tabs or semicolons; e.g. '3, 5;x' gives [3,
        // 5] and logs a warning for 'x'.
        string[] components = value.Split(new[] { ',', ' ', '\t', ';' }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < components.Length; i++)
        {
            int number;
            if (int.TryParse(components[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                values.Add(number);
            }
            else
            {
                MDebug.LogWarning("[EnvironmentController] '" + key + "' holds a value that is not a number: '" + components[i] + "'");
            }
        }

        return values;
    }

    public static bool isInChina()
    {
        try
        {
            // Any exception from reading the current region is treated as not being in China.
            return string.Equals(RegionInfo.CurrentRegion.TwoLetterISORegionName, "CN", StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static EnvironmentMarketplace marketplace()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
                return EnvironmentMarketplace.Apple;
            case RuntimePlatform.tvOS:
                return EnvironmentMarketplace.tvOS;
            case RuntimePlatform.Android:
                // On Android, Amazon is picked only when the marketplaceForLinking setting names
                // Amazon; any other value, or no value, gives GooglePlay.
                EnvironmentMarketplace linked = EnvironmentMarketplace.withName(stringForKey("marketplaceForLinking"));
                return linked == EnvironmentMarketplace.Amazon ? EnvironmentMarketplace.Amazon : EnvironmentMarketplace.GooglePlay;
            default:
                // Every other platform, the editor included, reports steam.
                return EnvironmentMarketplace.steam;
        }
    }
}
