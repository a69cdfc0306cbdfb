/*
 * Splits one tab-separated command line into arguments and keeps both the original text and a
 * lower-cased copy. args points at one of the two, and recapitalize and reToLower switch between
 * them without reparsing. The indexer, the typed getters and slicedArgList read whichever copy is
 * current, while ToString always rejoins the original text.
 */
using System.Collections.Generic;

public sealed class Command
{
    private readonly string[] originalArgs;
    private readonly string[] lowerCaseArgs;
    private string[] args;

    public Command(string commandText, bool toLower = true)
    {
        // A trailing carriage return or newline is removed before splitting, so a Windows line
        // ending does not stick to the last argument; null text becomes a single empty argument.
        string line = (commandText ?? string.Empty).TrimEnd('\r', '\n');
        originalArgs = line.Split('\t');
        lowerCaseArgs = new string[originalArgs.Length];
        for (int i = 0; i < originalArgs.Length; i++)
        {
            lowerCaseArgs[i] = originalArgs[i].ToLowerInvariant();
        }

        args = toLower ? lowerCaseArgs : originalArgs;
    }

    public string this[int index]
    {
        get
        {
            if (index < 0 || index >= args.Length)
            {
                return null;
            }

            return args[index];
        }
    }

    public int intForArg(int index)
    {
        return this[index].parseInt(0);
    }

    public float floatForArg(int index)
    {
        return this[index].parseFloat(0f);
    }

    public bool boolForArg(int index)
    {
        return this[index].parseBool(false);
    }

    public List<string> slicedArgList(int startIndex)
    {
        List<string> slice = new List<string>();
        for (int i = startIndex < 0 ? 0 : startIndex; i < args.Length; i++)
        {
            slice.Add(args[i]);
        }

        return slice;
    }

    public void recapitalize()
    {
        args = originalArgs;
    }

    public void reToLower()
    {
        args = lowerCaseArgs;
    }

    public override string ToString()
    {
        return string.Join("\t", originalArgs);
    }
}
