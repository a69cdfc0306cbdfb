/*
 * Stores an ordered list of strings as a JSON array under one player state key. Ints, floats,
 * bools and dates are encoded in the same text forms GameStateController uses. Values are pushed
 * in order and read back in that order through a cursor, so reads must follow the order of the
 * pushes. save stores the whole list and forces a write.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

public sealed class GameStateList
{
    private readonly string stateKey;
    private readonly List<string> values = new List<string>();
    private int readIndex;

    public GameStateList(string key)
    {
        stateKey = key;
        // Pushes are appended after the values loaded here, so writing a new list needs reset
        // first.
        values.AddRange(decode(GameStateController.playerStringForKey(stateKey)));
    }

    internal static List<string> decode(string encoded)
    {
        if (string.IsNullOrEmpty(encoded))
        {
            return new List<string>();
        }

        try
        {
            List<string> decoded = JsonSerializer.Deserialize<List<string>>(encoded);
            return decoded ?? new List<string>();
        }
        catch (JsonException)
        {
            // Unreadable JSON logs the raw text and yields an empty list, so every read is past
            // the end.
            MDebug.LogError("[GameStateList] Could not read saved list: '" + encoded + "'");
            return new List<string>();
        }
    }

    internal static string encode(List<string> list)
    {
        return JsonSerializer.Serialize(list);
    }

    private string nextRaw()
    {
        if (readIndex >= values.Count)
        {
            // Reading past the end still advances the cursor and returns null, so nextString and
            // nextDate return their defaults there; e.g. the third read from a two-item list gets
            // null.
            readIndex++;
            return null;
        }

        return values[readIndex++];
    }

    public int nextInt(int defaultValue = 0)
    {
        return nextRaw().parseInt(defaultValue);
    }

    public float nextFloat(float defaultValue = 0f)
    {
        return nextRaw().parseFloat(defaultValue);
    }

    public bool nextBool(bool defaultValue = false)
    {
        return nextRaw().parseBool(defaultValue);
    }

    public string nextString(string defaultValue = null)
    {
        return nextRaw() ?? defaultValue;
    }

    public DateTime nextDate(DateTime defaultValue)
    {
        return GameStateController.dateFromRaw(nextRaw(), defaultValue);
    }

    public void pushState(int value)
    {
        values.Add(value.ToString(CultureInfo.InvariantCulture));
    }

    public void pushState(float value)
    {
        values.Add(value.ToString("R", CultureInfo.InvariantCulture));
    }

    public void pushState(bool value)
    {
        values.Add(value ? "1" : "0");
    }

    public void pushState(string value)
    {
        values.Add(value);
    }

    public void pushState(DateTime value)
    {
        values.Add(value.ToBinary().ToString(CultureInfo.InvariantCulture));
    }

    public void reset()
    {
        values.Clear();
        readIndex = 0;
    }

    public void save()
    {
        GameStateController.setPlayerStringForKey(stateKey, encode(values));
        GameStateController.save();
    }

    public void removeFromState()
    {
        reset();
        GameStateController.removePlayerKey(stateKey);
        GameStateController.save();
    }
}
