/*
 * Null-tolerant string checks that return false when either argument is null. The prefix and
 * suffix tests compare exact character codes one by one, with no culture or case handling.
 */
using System;

public static class StringExtensions
{
    public static bool StartsWithFast(this string text, string prefix)
    {
        if (text == null || prefix == null)
        {
            return false;
        }

        // An empty prefix matches any non-null text because the loop never runs; an empty suffix
        // behaves the same way.
        int prefixLength = prefix.Length;
        if (prefixLength > text.Length)
        {
            return false;
        }

        for (int i = 0; i < prefixLength; i++)
        {
            if (text[i] != prefix[i])
            {
                return false;
            }
        }

        return true;
    }

    public static bool EndsWithFast(this string text, string suffix)
    {
        if (text == null || suffix == null)
        {
            return false;
        }

        int suffixLength = suffix.Length;
        int offset = text.Length - suffixLength;
        if (offset < 0)
        {
            return false;
        }

        for (int i = 0; i < suffixLength; i++)
        {
            if (text[offset + i] != suffix[i])
            {
                return false;
            }
        }

        return true;
    }

    public static bool CaseInsensitiveContains(this string text, string value, StringComparison comparison = StringComparison.OrdinalIgnoreCase)
    {
        if (text == null || value == null)
        {
            return false;
        }

        // The comparison is a parameter, so despite the default a caller can ask for
        // case-sensitive matching. An empty value always matches.
        return text.IndexOf(value, comparison) >= 0;
    }
}
