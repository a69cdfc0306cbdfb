/*
 * Saves screenshots taken during automated test runs as PNG files and writes bash scripts that
 * tile those files into contact sheets. bootstrap picks and creates the output folder, and
 * bootstrapDidComplete hands capture to AutotestController as its screenCaptureAction. Each
 * capture takes the next value of a shared static counter and starts a coroutine that grabs the
 * screen at the end of the frame, scales it down and writes it under that counter plus a cleaned
 * name. generateBashScripts reads those file names back, so it parses the name layout that
 * fileNameFor produces. clearCaptureDirectory removes PNGs, scripts and the sheets folder between
 * runs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

public sealed class AutotestScreenCapture : MonoBehaviour
{
	/// <summary>
	/// The counter is a float and is written with one decimal. A value such as 3.5 sorts between 3
	/// and 4, and generateBashScripts' CeilToInt puts it in the group for screen 4.
	/// </summary>
	public static float				screenCaptureIndex = 1f;

	/// <summary>
	/// Fraction of the screen size used for saved images. It is clamped to 0.05..1 when a capture
	/// runs.
	/// </summary>
	public float					captureResolutionScale = 0.5f;

	private string					captureDirectoryRoot;

	public void bootstrap()
	{
		// Both roots end in "/" because file names and "sheets/" are appended to them directly.
		captureDirectoryRoot = SystemHelper.documentsDirectory() + "ScreenCapture/";
		// On a testbot, captures go one folder above Application.dataPath instead of under the
		// documents folder.
		if(AutotestController.isTestbot() == true)
		{
			captureDirectoryRoot = Application.dataPath + "/../ScreenCapture/";
		}
		// CreateDirectory does nothing when the folder already exists, so calling bootstrap again
		// is harmless.
		Directory.CreateDirectory(captureDirectoryRoot);
	}

	public void bootstrapDidComplete()
	{
		SingletonMono<AutotestController>.instance.screenCaptureAction = new System.Action<string>(capture);
		MDebug.LogGreen("[AutotestScreenCapture] captures go to " + captureDirectoryRoot);
	}

	private string captureDirectory()
	{
		// A capture or clear that runs before bootstrap sets up the folder on demand.
		if(captureDirectoryRoot == null)
		{
			bootstrap();
		}
		return captureDirectoryRoot;
	}

	public void capture(string captureName)
	{
		// The index is passed by value before the increment, so each coroutine keeps its own
		// number even when several captures start in the same frame.
		StartCoroutine(captureAtEndOfFrame(captureName, screenCaptureIndex));
		screenCaptureIndex += 1f;
	}

	private IEnumerator captureAtEndOfFrame(string captureName, float index)
	{
		// Waits until the frame has finished rendering, so the capture shows the complete screen.
		yield return new WaitForEndOfFrame();

		float scale = Mathf.Clamp(captureResolutionScale, 0.05f, 1f);
		// Example: a 1920x1080 screen at scale 0.5 gives 960x540. Max(1, ...) keeps a tiny screen
		// from producing a zero-sized texture.
		int width = Mathf.Max(1, Mathf.RoundToInt(Screen.width * scale));
		int height = Mathf.Max(1, Mathf.RoundToInt(Screen.height * scale));

		RenderTexture renderTexture = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
		Texture2D textureWriter = new Texture2D(width, height, TextureFormat.ARGB32, false);

		Graphics.Blit(null, renderTexture, Vector2.one, Vector2.zero);
		// ReadPixels reads from RenderTexture.active, so the target must be made active before the
		// read and cleared afterwards.
		RenderTexture.active = renderTexture;
		textureWriter.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		byte[] bytes = textureWriter.EncodeToPNG();
		RenderTexture.active = null;

		// Both textures are created for every capture, so they are destroyed here to avoid piling
		// up textures.
		Destroy(renderTexture);
		Destroy(textureWriter);

		// Produces a path such as root + "0003.0_title_screen.png".
		string filename = captureDirectory() + fileNameFor(index, captureName);
		File.WriteAllBytes(filename, bytes);
		MDebug.LogGreen("[AutotestScreenCapture] " + filename);
	}

	private static string fileNameFor(float index, string captureName)
	{
		// Every invalid file-name character and every space becomes '_', so "main menu" becomes
		// "main_menu". A null name gives an empty part, as in "0001.0_.png".
		StringBuilder safeName = new StringBuilder(captureName == null ? 0 : captureName.Length);
		char[] invalid = Path.GetInvalidFileNameChars();
		if(captureName != null)
		{
			for(int i = 0; i < captureName.Length; i++)
			{
				char c = captureName[i];
				safeName.Append(Array.IndexOf(invalid, c) >= 0 || c == ' ' ? '_' : c);
			}
		}
		// "0000.0" pads with zeros, so 12 gives "0012.0". The ordinal sort then matches numeric
		// order for indices below 10000.
		return string.Format("{0}_{1}.png", index.ToString("0000.0", CultureInfo.InvariantCulture), safeName);
	}

	public void clearCaptureDirectory()
	{
		string root = captureDirectory();
		// With no folder there is nothing to delete, so the folder is created and the method
		// returns.
		if(Directory.Exists(root) == false)
		{
			Directory.CreateDirectory(root);
			return;
		}

		int removed = 0;
		foreach(string file in Directory.GetFiles(root))
		{
			// Only .png and .sh files are deleted; any other file in the folder stays.
			if(file.EndsWith(".png", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".sh", StringComparison.OrdinalIgnoreCase))
			{
				File.Delete(file);
				removed++;
			}
		}

		// The sheets subfolder, which the montage scripts create, is removed with everything in
		// it.
		string sheets = root + "sheets/";
		if(Directory.Exists(sheets) == true)
		{
			Directory.Delete(sheets, true);
		}

		MDebug.LogGreen("[AutotestScreenCapture] cleared " + removed + " files from " + root);
	}

	public void generateBashScripts(int columns)
	{
		// Any column count below 1 is raised to 1 so the -tile argument stays valid.
		if(columns < 1)
		{
			columns = 1;
		}

		SortedDictionary<int, List<string>> byScreen = new SortedDictionary<int, List<string>>();
		SortedDictionary<string, List<string>> byLanguage = new SortedDictionary<string, List<string>>(StringComparer.Ordinal);

		string root = captureDirectory();
		// Sorting the zero-padded names ordinally keeps each group's files in capture order.
		string[] files = Directory.Exists(root) ? Directory.GetFiles(root, "*.png") : new string[0];
		Array.Sort(files, StringComparer.Ordinal);
		for(int i = 0; i < files.Length; i++)
		{
			string file = Path.GetFileName(files[i]);
			int split = file.IndexOf('_');
			float index;
			// Names without a numeric prefix before the first '_' are skipped, so files not made
			// by capture are ignored.
			if(split <= 0 || float.TryParse(file.Substring(0, split), NumberStyles.Float, CultureInfo.InvariantCulture, out index) == false)
			{
				continue;
			}

			// Fractional indices join the next whole screen, for example 2.5 goes with 3.
			int screen = Mathf.CeilToInt(index);
			List<string> screenFiles;
			if(byScreen.TryGetValue(screen, out screenFiles) == false)
			{
				screenFiles = new List<string>();
				byScreen[screen] = screenFiles;
			}
			screenFiles.Add(file);

			string rest = file.Substring(split + 1);
			int languageEnd = rest.IndexOf('_');
			// The field between the first and second '_' is treated as the language:
			// "0003.0_en_title.png" gives "en", while "0003.0_title.png" has no second '_' and
			// gives "unknown".
			string language = languageEnd > 0 ? rest.Substring(0, languageEnd) : "unknown";
			List<string> languageFiles;
			if(byLanguage.TryGetValue(language, out languageFiles) == false)
			{
				languageFiles = new List<string>();
				byLanguage[language] = languageFiles;
			}
			languageFiles.Add(file);
		}

		StringBuilder screens = scriptHeader();
		foreach(KeyValuePair<int, List<string>> entry in byScreen)
		{
			screens.Append("montage");
			appendFiles(screens, entry.Value);
			// "-tile Nx" fixes the column count and lets rows grow, giving one sheet per screen.
			screens.AppendFormat(" -tile {0}x -geometry +4+4 -background '#202020' sheets/screen_{1}.png\n", columns, entry.Key.ToString("0000", CultureInfo.InvariantCulture));
		}

		StringBuilder languages = scriptHeader();
		foreach(KeyValuePair<string, List<string>> entry in byLanguage)
		{
			languages.Append("montage");
			appendFiles(languages, entry.Value);
			// "-tile NxN" makes square pages. The quoted %03d lets montage number the extra pages
			// when a language has more files than fit on one page.
			languages.AppendFormat(" -tile {0}x{0} -geometry +4+4 -background '#202020' 'sheets/language_{1}_%03d.png'\n", columns, entry.Key);
		}

		// Makes sure the folder exists before the scripts are written into it.
		Directory.CreateDirectory(root);
		SystemHelper.writeStringToFile(root + "montage_by_screen.sh", screens.ToString());
		SystemHelper.writeStringToFile(root + "montage_by_language.sh", languages.ToString());

		MDebug.LogGreen(string.Format("[AutotestScreenCapture] bash scripts for {0} captures: {1} screens, {2} languages, {3} columns", files.Length, byScreen.Count, byLanguage.Count, columns));
	}

	private static StringBuilder scriptHeader()
	{
		StringBuilder script = new StringBuilder(4096);
		script.Append("#!/bin/bash\n");
		// set -e stops the script at the first failing montage.
		script.Append("set -e\n");
		// Changes to the script's own folder so the bare file names and "sheets/" resolve however
		// the script is started.
		script.Append("cd \"$(dirname \"$0\")\"\n");
		script.Append("mkdir -p sheets\n");
		return script;
	}

	private static void appendFiles(StringBuilder script, List<string> files)
	{
		for(int i = 0; i < files.Count; i++)
		{
			script.Append(" '");
			// Each single quote becomes '\'' (close the quote, add an escaped quote, reopen), so
			// names with quotes stay one shell argument.
			script.Append(files[i].Replace("'", "'\\''"));
			script.Append("'");
		}
	}
}
