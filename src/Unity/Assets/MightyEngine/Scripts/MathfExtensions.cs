/*
 * Leniently parses strings into int, float and bool, falling back to a caller-given default
 * instead of throwing. Input is trimmed first, and the object overload of parseInt goes through
 * ToString.
 */
using System.Globalization;

public static class MathfExtensions
{
    public static int parseInt(this string text, int defaultValue = 0)
    {
        if (string.IsNullOrEmpty(text))
        {
            return defaultValue;
        }

        string trimmed = text.Trim();
        int result;
        if (int.TryParse(trimmed, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
        {
            return result;
        }

        // The second attempt accepts decimal and exponent forms within int range and truncates
        // toward zero. For example, "3.9" gives 3, "-2.5" gives -2 and "1e3" gives 1000, while
        // "5000000000" gives the default.
        double asDouble;
        if (double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out asDouble) && asDouble >= int.MinValue && asDouble <= int.MaxValue)
        {
            return (int)asDouble;
        }

        return defaultValue;
    }

    public static int parseInt(object value, int defaultValue = 0)
    {
        return value == null ? defaultValue : parseInt(value.ToString(), defaultValue);
    }

    public static float parseFloat(this string text, float defaultValue = 0f)
    {
        if (string.IsNullOrEmpty(text))
        {
            return defaultValue;
        }

        string trimmed = text.Trim();
        float result;
        if (float.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
        {
            return result;
        }

        // The parse falls back to the current culture, so under a culture with a comma decimal
        // separator "1,5" still gives 1.5.
        if (float.TryParse(trimmed, NumberStyles.Float, CultureInfo.CurrentCulture, out result))
        {
            return result;
        }

        return defaultValue;
    }

    public static bool parseBool(this string text, bool defaultValue = false)
    {
        if (string.IsNullOrEmpty(text))
        {
            return defaultValue;
        }

        // Matching ignores case and surrounding spaces, so " YES " is true. Anything unlisted,
        // such as "maybe", gives the default.
        switch (text.Trim().ToLowerInvariant())
        {
            case "yes":
            case "y":
            case "true":
            case "t":
            case "1":
            case "on":
                return true;
            case "no":
            case "n":
            case "false":
            case "f":
            case "0":
            case "off":
                return false;
        }

        return defaultValue;
    }
}
