/*
 * Runs text scripts of commands: each line that is not blank and not a comment is parsed into a
 * Command and passed to the function registered under its first argument. Functions are registered
 * on the shared dispatcher. bootstrapScripts reads a list of script resource names and runs each
 * one through runScript, which isolates a failing line. splitAndExecute runs the text it is given
 * and lets a function's exception reach its caller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class CommandDispatch
{
    private const string scriptListResource = "Config/Scripts";

    public static readonly CommandDispatch dispatcher = new CommandDispatch();

    /// <summary>
    /// Lookup ignores case, so 'Spawn' and 'spawn' reach the same function.
    /// </summary>
    private readonly Dictionary<string, Action<Command>> functions = new Dictionary<string, Action<Command>>(StringComparer.OrdinalIgnoreCase);

    public void registerFunction(string functionName, Action<Command> function)
    {
        if (string.IsNullOrEmpty(functionName) || function == null)
        {
            MDebug.LogError("[CommandDispatch] registerFunction needs a name and a function");
            return;
        }

        functions[functionName] = function;
    }

    public void splitAndExecute(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        string[] lines = text.Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            execute(lines[i]);
        }
    }

    private bool execute(string line)
    {
        if (isBlankOrComment(line))
        {
            return false;
        }

        Command theCommand = new Command(line);
        Action<Command> function;
        // Command has already lower-cased the first argument; trimming it lets a name with stray
        // spaces around it still match.
        if (!functions.TryGetValue(theCommand[0].Trim(), out function))
        {
            MDebug.LogError("[CommandDispatch] No function registered for '" + line.Split('\t')[0].Trim() + "'");
            return false;
        }

        function(theCommand);
        return true;
    }

    private static bool isBlankOrComment(string line)
    {
        if (line == null)
        {
            return true;
        }

        string trimmed = line.Trim();
        // Because the line is trimmed first, indented comments and lines holding only spaces or a
        // carriage return are also skipped.
        return trimmed.Length == 0 || trimmed.StartsWithFast("//") || trimmed.StartsWithFast("#");
    }

    public static void bootstrapScripts()
    {
        TextAsset scriptList = Resources.Load(scriptListResource) as TextAsset;
        if (scriptList == null)
        {
            MDebug.LogError("[CommandDispatch] No script list at Resources/" + scriptListResource);
            return;
        }

        string[] scriptNames = scriptList.text.Split('\n');
        for (int i = 0; i < scriptNames.Length; i++)
        {
            if (isBlankOrComment(scriptNames[i]))
            {
                continue;
            }

            // Trimming drops a trailing carriage return; the entry is then used as a Resources
            // path, which Resources.Load expects without a file extension.
            dispatcher.runScript(scriptNames[i].Trim());
        }
    }

    private void runScript(string scriptName)
    {
        TextAsset script = Resources.Load(scriptName) as TextAsset;
        if (script == null)
        {
            MDebug.LogError("[CommandDispatch] Missing config script Resources/" + scriptName);
            return;
        }

        int commandCount = 0;
        string[] lines = script.text.Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            try
            {
                // Only lines that reach a registered function are counted. Blank lines, comments
                // and unknown names return false. A line whose function throws is logged with its
                // 1-based number and skipped, so later lines still run.
                if (execute(lines[i]))
                {
                    commandCount++;
                }
            }
            catch (Exception ex)
            {
                MDebug.LogError("[CommandDispatch] " + scriptName + " line " + (i + 1) + " failed: " + ex);
            }
        }

        MDebug.Log("[CommandDispatch] Ran " + commandCount + " commands from " + scriptName);
    }
}
