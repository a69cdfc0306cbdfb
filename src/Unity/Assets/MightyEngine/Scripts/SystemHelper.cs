/*
 * File and string helpers built on Unity's persistent data folder. documentsDirectory creates the
 * folder and ensures a trailing separator so file names can be appended. Reads return null on any
 * failure, and writes log errors instead of throwing. String writes are funnelled through
 * writeBytesToFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public static class SystemHelper
{
    public static string documentsDirectory()
    {
        string directory = Application.persistentDataPath;
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }

        // Without the trailing separator, documentFilePath("save.json") would glue the name onto
        // the folder name itself.
        if (!directory.EndsWith("/") && !directory.EndsWith(Path.DirectorySeparatorChar.ToString()))
        {
            directory += "/";
        }

        return directory;
    }

    public static string documentFilePath(string filename)
    {
        return documentsDirectory() + filename;
    }

    public static string stringWithContentsOfFile(string path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            return null;
        }

        try
        {
            return File.ReadAllText(path);
        }
        catch (Exception ex)
        {
            MDebug.LogError("[SystemHelper] Could not read '" + path + "': " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// The argument order here is the reverse of writeStringToFile's.
    /// </summary>
    public static void saveStringToFile(string contents, string path)
    {
        writeStringToFile(path, contents);
    }

    public static void writeStringToFile(string path, string contents)
    {
        // Null contents are written as an empty file.
        writeBytesToFile(path, Encoding.UTF8.GetBytes(contents ?? string.Empty));
    }

    public static void writeBytesToFile(string path, byte[] bytes, bool atomically = true)
    {
        if (string.IsNullOrEmpty(path))
        {
            MDebug.LogError("[SystemHelper] writeBytesToFile was given no path");
            return;
        }

        try
        {
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            if (!atomically)
            {
                File.WriteAllBytes(path, bytes ?? new byte[0]);
                return;
            }

            // The data goes to a sibling ".tmp" file first and is then moved over the target. A
            // failure while writing therefore leaves any earlier file at path intact.
            string temporaryPath = path + ".tmp";
            File.WriteAllBytes(temporaryPath, bytes ?? new byte[0]);
            File.Move(temporaryPath, path, true);
        }
        catch (Exception ex)
        {
            MDebug.LogError("[SystemHelper] Could not write '" + path + "': " + ex.Message);
        }
    }

    public static bool stringsMatch(string first, string second)
    {
        // The comparison is ordinal and ignores case; two nulls match, but null and "" do not.
        return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
    }

    public static string listToString<T>(List<T> list)
    {
        if (list == null)
        {
            return "null";
        }

        // For example, a list of 1, null, 3 gives "[1, null, 3]", and an empty list gives "[]".
        StringBuilder builder = new StringBuilder("[");
        for (int i = 0; i < list.Count; i++)
        {
            if (i > 0)
            {
                builder.Append(", ");
            }

            builder.Append(list[i] == null ? "null" : list[i].ToString());
        }

        builder.Append("]");
        return builder.ToString();
    }
}
