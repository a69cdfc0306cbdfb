/*
 * Keeps the player's saved game as a string-to-string dictionary stored as JSON in PlayerPrefs,
 * read lazily and exposed through typed get and set methods. A change only marks the state dirty.
 * LateUpdate then writes it once per frame, or it is written at once when no active instance
 * exists; pause, quit and an explicit save also write it. Each write may push a base64 copy to the
 * cloud store, but only when local progress, measured by highestLevelIn, is at least as far as the
 * cloud's. cloudDidUpdate offers the cloud save when it is further ahead, and switchToCloudSave
 * adopts it and restarts from the first scene.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

public sealed class GameStateController : BootableMonoBehaviour, IPauseable
{
    private const string statePrefsKey = "gameState";
    private const string saveTimePrefsKey = "gameStateSaveTime";
    private const string cloudStateKey = "gamestate";
    private const string cloudSaveTimeKey = "gamestatesavetime";
    private const string unlocksKey = "gscunlk";
    private const string levelStateKey = "lvlctr";

    private static GameStateController sharedInstance;
    private static Dictionary<string, string> playerState;
    private static Dictionary<string, string> cloudState;
    private static GameStateFlags unlocks;
    private static bool needsWrite;

    public static bool gameIsPaused { get; set; }

    public static float gameSpeed { get; set; } = 1f;

    public static GameStateController instance
    {
        get
        {
            if (sharedInstance == null)
            {
                // Falls back to a scene search when no instance has run Awake yet or the last one
                // was destroyed.
                sharedInstance = FindObjectOfType<GameStateController>();
            }

            return sharedInstance;
        }
    }

    private void Awake()
    {
        if (sharedInstance == null)
        {
            sharedInstance = this;
        }
    }

    private void OnDestroy()
    {
        if (sharedInstance == this)
        {
            sharedInstance = null;
        }
    }

    public override void bootstrap(Action completion)
    {
        // Pending changes are written before the cache is dropped, so nothing set before bootstrap
        // is lost when the log line below reads the state back from PlayerPrefs.
        if (needsWrite)
        {
            writeState();
        }

        playerState = null;
        unlocks = null;
        MDebug.Log("[GameStateController] Loaded " + state.Count + " player keys");

        ApplicationPauseController.registerForPauses(this);
        // cloudDidUpdate is given to the cloud store as its update callback; completion runs as
        // soon as PlatformSpecificCloudSave.bootstrap returns.
        PlatformSpecificCloudSave.bootstrap(cloudDidUpdate);

        if (completion != null)
        {
            completion();
        }
    }

    private void LateUpdate()
    {
        if (needsWrite)
        {
            writeState();
        }
    }

    private void OnApplicationQuit()
    {
        writeState();
    }

    public void prepareForPause()
    {
        writeState();
    }

    public void appDidReturnFromPause()
    {
        PlatformSpecificCloudSave.instance.forceRefresh();
    }

    #region State storage

    private static Dictionary<string, string> state
    {
        get
        {
            if (playerState == null)
            {
                playerState = decodeState(PlayerPrefs.GetString(statePrefsKey, null));
            }

            return playerState;
        }
    }

    private static Dictionary<string, string> decodeState(string json)
    {
        // Empty text and unreadable JSON both give a new empty dictionary, so callers never get
        // null.
        if (string.IsNullOrEmpty(json))
        {
            return new Dictionary<string, string>();
        }

        try
        {
            Dictionary<string, string> decoded = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
            return decoded ?? new Dictionary<string, string>();
        }
        catch (JsonException ex)
        {
            MDebug.LogError("[GameStateController] Saved state could not be read: " + ex.Message);
            return new Dictionary<string, string>();
        }
    }

    private static string encodedState(Dictionary<string, string> theState)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(theState)));
    }

    private static Dictionary<string, string> decodeEncodedState(string base64)
    {
        if (string.IsNullOrEmpty(base64))
        {
            // Returns null rather than an empty dictionary for a missing or non-base64 cloud
            // value, so cloudState == null means there is no cloud save. Base64 that holds bad
            // JSON still decodes to an empty dictionary.
            return null;
        }

        try
        {
            return decodeState(Encoding.UTF8.GetString(Convert.FromBase64String(base64)));
        }
        catch (FormatException)
        {
            MDebug.LogError("[GameStateController] Cloud state is not base64");
            return null;
        }
    }

    private static void stateDidChange()
    {
        needsWrite = true;
        // Without an active, enabled instance LateUpdate would not run, so the change is written
        // immediately.
        if (sharedInstance == null || !sharedInstance.isActiveAndEnabled)
        {
            writeState();
        }
    }

    private static void writeState()
    {
        // The save time is stored as DateTime.ToBinary text, the same form that dateFromRaw reads
        // back.
        string savedAt = DateTime.UtcNow.ToBinary().ToString(CultureInfo.InvariantCulture);
        PlayerPrefs.SetString(statePrefsKey, JsonSerializer.Serialize(state));
        PlayerPrefs.SetString(saveTimePrefsKey, savedAt);
        PlayerPrefs.Save();
        needsWrite = false;

        PlatformSpecificCloudSave cloud = PlatformSpecificCloudSave.instance;
        // The upload is skipped while the cloud store has not finished booting or holds a further
        // level, so a less advanced local save never overwrites it; e.g. local 12 and cloud 15
        // writes only PlayerPrefs. A null cloudState counts as level 0.
        if (cloud.cloudHasFinishedBooting() && highestLevelIn(state) >= highestLevelIn(cloudState))
        {
            cloud.setString(cloudStateKey, encodedState(state));
            cloud.setString(cloudSaveTimeKey, savedAt);
            cloud.saveToCloud();
        }
    }

    public static void save()
    {
        writeState();
    }

    private static string rawValue(string key)
    {
        string value;
        if (key != null && state.TryGetValue(key, out value))
        {
            return value;
        }

        return null;
    }

    private static void setRawValue(string key, string value)
    {
        if (key == null)
        {
            MDebug.LogError("[GameStateController] Cannot store a value without a key");
            return;
        }

        string current;
        // An unchanged value is not stored again, so it does not trigger a write.
        if (state.TryGetValue(key, out current) && current == value)
        {
            return;
        }

        state[key] = value;
        stateDidChange();
    }

    #endregion

    #region Player keys

    public static bool playerKeyExists(string key)
    {
        return key != null && state.ContainsKey(key);
    }

    public static void removePlayerKey(string key)
    {
        if (key != null && state.Remove(key))
        {
            stateDidChange();
        }
    }

    public static string playerStringForKey(string key, string defaultValue = null)
    {
        return rawValue(key) ?? defaultValue;
    }

    public static void setPlayerStringForKey(string key, string value)
    {
        setRawValue(key, value);
    }

    public static int playerIntForKey(string key, int defaultValue = 0)
    {
        return rawValue(key).parseInt(defaultValue);
    }

    public static void setPlayerIntForKey(string key, int value)
    {
        setRawValue(key, value.ToString(CultureInfo.InvariantCulture));
    }

    public static float playerFloatForKey(string key, float defaultValue = 0f)
    {
        return rawValue(key).parseFloat(defaultValue);
    }

    public static void setPlayerFloatForKey(string key, float value)
    {
        setRawValue(key, value.ToString("R", CultureInfo.InvariantCulture));
    }

    public static double playerDoubleForKey(string key, double defaultValue = 0.0)
    {
        string raw = rawValue(key);
        double result;
        // Tries invariant culture first and then current culture, matching
        // EnvironmentController.doubleForKey; null or unparsable text gives the default.
        if (raw != null && (double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out result) || double.TryParse(raw, NumberStyles.Float, CultureInfo.CurrentCulture, out result)))
        {
            return result;
        }

        return defaultValue;
    }

    public static bool playerBoolForKey(string key, bool defaultValue = false)
    {
        return rawValue(key).parseBool(defaultValue);
    }

    public static void setPlayerBoolForKey(string key, bool value)
    {
        setRawValue(key, value ? "1" : "0");
    }

    public static DateTime playerDateTimeForKey(string key, DateTime defaultValue = default(DateTime))
    {
        return dateFromRaw(rawValue(key), defaultValue);
    }

    public static void setPlayerDateTimeForKey(string key, DateTime value)
    {
        setRawValue(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));
    }

    internal static DateTime dateFromRaw(string raw, DateTime defaultValue)
    {
        long binary;
        if (raw != null && long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out binary))
        {
            try
            {
                return DateTime.FromBinary(binary);
            }
            catch (ArgumentException)
            {
                return defaultValue;
            }
        }

        return defaultValue;
    }

    #endregion

    #region Locks

    private static GameStateFlags unlockFlags
    {
        get
        {
            if (unlocks == null)
            {
                // Created on first use from the int stored under unlocksKey. Code that changes
                // that stored value sets unlocks to null so the flags are read again.
                unlocks = new GameStateFlags(unlocksKey);
            }

            return unlocks;
        }
    }

    public static bool itemIsUnlocked(GameStateLocks item)
    {
        // The enum's numeric value is used as the bit index, so only values 0 to 31 can be stored;
        // any other value logs an error and reads as locked.
        return unlockFlags.flagIsSet((int)item);
    }

    public static bool itemIsLocked(GameStateLocks item)
    {
        return !itemIsUnlocked(item);
    }

    public static void unlockItem(GameStateLocks item)
    {
        if (itemIsUnlocked(item))
        {
            return;
        }

        MDebug.Log("[GameStateController] Unlocked " + item);
        unlockFlags.setFlag((int)item, true);
        unlockFlags.save();
    }

    public static void lockItem(GameStateLocks item)
    {
        if (itemIsLocked(item))
        {
            return;
        }

        MDebug.Log("[GameStateController] Locked " + item);
        unlockFlags.setFlag((int)item, false);
        unlockFlags.save();
    }

    public static void lockAll()
    {
        // Clears the bit for each declared enum value only; any other set bit stays set.
        foreach (GameStateLocks item in Enum.GetValues(typeof(GameStateLocks)))
        {
            unlockFlags.setFlag((int)item, false);
        }

        unlockFlags.save();
    }

    public static void clearUnlockerState()
    {
        // Removes the stored key and drops the cache, so the next access builds new flags from the
        // now-absent key.
        unlockFlags.removeFromState();
        unlocks = null;
    }

    #endregion

    #region Whole state

    public void deleteAll()
    {
        MDebug.Log("[GameStateController] deleteAll");
        state.Clear();
        unlocks = null;
        // This write also reaches the cloud once the cloud store has booted, but only if it holds
        // no level above 0, because the cleared local state counts as level 0.
        writeState();
    }

    public string base64State()
    {
        return encodedState(state);
    }

    public string localLastSaveTime()
    {
        return formattedSaveTime(PlayerPrefs.GetString(saveTimePrefsKey, null));
    }

    public string cloudLastSaveTime()
    {
        return formattedSaveTime(PlatformSpecificCloudSave.instance.stringForKey(cloudSaveTimeKey));
    }

    private static string formattedSaveTime(string raw)
    {
        DateTime savedAt = dateFromRaw(raw, DateTime.MinValue);
        if (savedAt == DateTime.MinValue)
        {
            // DateTime.MinValue marks a missing or unreadable time and is shown as an empty
            // string. Other times are converted to local time and shown in the current culture's
            // short date and time format.
            return string.Empty;
        }

        return savedAt.ToLocalTime().ToString("g", CultureInfo.CurrentCulture);
    }

    public int getHighestLevelCompleted(bool fromCloud)
    {
        return highestLevelIn(fromCloud ? cloudState : state);
    }

    private static int highestLevelIn(Dictionary<string, string> theState)
    {
        string levelState;
        if (theState == null || !theState.TryGetValue(levelStateKey, out levelState))
        {
            return 0;
        }

        // The level counter key holds a GameStateList JSON array whose first entry is parsed as
        // the level; e.g. ["7","2"] reads the "7". A missing key, an empty list or a null state
        // gives 0.
        List<string> values = GameStateList.decode(levelState);
        return values.Count > 0 ? values[0].parseInt(0) : 0;
    }

    private void cloudDidUpdate()
    {
        cloudState = decodeEncodedState(PlatformSpecificCloudSave.instance.stringForKey(cloudStateKey));
        MDebug.Log("[GameStateController] Cloud store updated: " + (cloudState == null ? "no saved game" : "saved game at level " + highestLevelIn(cloudState)));
        // SaveGamePanel is shown only when the cloud save is further along than the local one.
        if (highestLevelIn(cloudState) > highestLevelIn(state))
        {
            MenuController.showUI("SaveGamePanel");
        }
    }

    public void switchToCloudSave()
    {
        if (cloudState == null)
        {
            MDebug.LogWarning("[GameStateController] switchToCloudSave: there is no cloud save");
            return;
        }

        MDebug.Log("[GameStateController] Switching to the cloud save");
        // A copy is taken so that later local changes do not alter cloudState.
        playerState = new Dictionary<string, string>(cloudState);
        unlocks = null;
        writeState();
        // With local and cloud levels now equal, the write above can also upload. Scene 0 is then
        // reloaded so the game restarts on the adopted state.
        SceneManager.LoadScene(0);
    }

    #endregion
}
