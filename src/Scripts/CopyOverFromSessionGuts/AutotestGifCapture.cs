/*
 * Keeps a rolling ring of recent screen frames in render textures and writes them out as numbered
 * PNGs in a new numbered folder when an assert, error or exception is logged, or when a scripted
 * tester calls forceCapture. bootstrapDidComplete reads the settings from EnvironmentController,
 * allocates every texture, wipes and recreates the capture root, hooks the log handler and
 * forceCapture, and only then sets doCapture. Update starts CaptureScreenshot each time the
 * interval elapses. The doingCopy flag pauses capturing and blocks further dumps while
 * WriteAllRenderTexturesToDisk runs. OnDestroy releases the textures and unhooks the log handler.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public sealed class AutotestGifCapture : MonoBehaviour
{
	
	/// <summary>
	/// Stays false until bootstrapDidComplete has allocated everything. Update, forceCapture and
	/// HandleLog do nothing while it is false, and CaptureScreenshot waits while it is false.
	/// </summary>
	public bool						doCapture = false;
	private float					delayBetweenCaptures;
	private float					lastCaptureTime;
	/// <summary>
	/// Ring size, secs * fps rounded: 2.5 s at 12 fps gives 30 slots.
	/// </summary>
	private int						capturesToKeep;
	private float					captureResolutionScale;

	private string					captureDirectoryRoot;
	/// <summary>
	/// Counts every capture ever taken, so a dump before the ring has filled writes only the slots
	/// that hold frames.
	/// </summary>
	private int						totalFramesCaptured = 0;
	/// <summary>
	/// Slot that the next capture overwrites; the newest frame sits one slot before it, wrapping to
	/// the end.
	/// </summary>
	private int						nextCaptureIndex = 0;
	private int						nextGifFolderIndex = 0;

	/// <summary>
	/// True from the moment a dump is requested until its last PNG is written.
	/// </summary>
	private bool					doingCopy = false;

	private List<RenderTexture>		renderTextures;
	private RenderTexture			renderTextureReader;
	/// <summary>
	/// CPU-side texture at the scaled size, reused by every PNG write.
	/// </summary>
	private Texture2D				textureWriter;

	public void bootstrap()
	{
		
	}

	public void bootstrapDidComplete()
	{
		MDebug.LogGreen("GIF CAPTURE SHOULD BOOT:" + EnvironmentController.boolForKey("autoTestingGifEnabled"));
		if(EnvironmentController.boolForKey("autoTestingGifEnabled") == false)
		{
			// Removes only this component and returns before anything is allocated or hooked, so
			// OnDestroy finds every field null.
			DestroyImmediate(this);
			return;
		}

		int fps = EnvironmentController.intForKey("autoTestingGifFps");
		float secs = EnvironmentController.floatForKey("autoTestingGifSeconds");

		// If fps is 0, the float division gives positive infinity, so Update never starts a
		// capture.
		delayBetweenCaptures = 1f / fps;
		lastCaptureTime = Time.time;

		capturesToKeep = Mathf.RoundToInt(secs * fps);
		captureResolutionScale = EnvironmentController.floatForKey("autoTestingGifResPercent");
		if(captureResolutionScale <= 0f)
		{
			captureResolutionScale = 1f;
		}

		// For example, 1920x1080 at a scale of 0.5 gives 960x540 for the ring and the writer.
		int width = Mathf.RoundToInt(Screen.width * captureResolutionScale);
		int height = Mathf.RoundToInt(Screen.height * captureResolutionScale);

		// The reader stays at full screen size because it is the intermediate step when the ring
		// is downscaled.
		renderTextureReader = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
		renderTextureReader.name = "GIF Capture - RenderTexture Reader";
		textureWriter = new Texture2D(width, height, TextureFormat.ARGB32, false);
		textureWriter.name = "GIF Capture - Texture2D Writer";

		// Every slot is allocated here up front, so capturing only overwrites existing textures.
		renderTextures = new List<RenderTexture>(capturesToKeep);
		for(int i = 0; i < capturesToKeep; i++)
		{
			RenderTexture renderTexture = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
			renderTexture.name = "GIF Capture - RenderTexture " + i;

			renderTextures.Add(renderTexture);
		}

		captureDirectoryRoot = SystemHelper.documentsDirectory() + "GifCapture/";
		if(AutotestController.isTestbot() == true)
		{
			captureDirectoryRoot = Application.dataPath + "/../GifCapture/";
		}

		// Deleting the whole root also removes dumps left from earlier runs.
		if(Directory.Exists(captureDirectoryRoot) == true)
		{
			Directory.Delete(captureDirectoryRoot, true);
		}
		Directory.CreateDirectory(captureDirectoryRoot);

		SystemHelper.writeStringToFile(captureDirectoryRoot + "fps.txt", fps.ToString());

		// The empty flip.txt marker is written only when the capture is scaled and the graphics
		// API is none of OpenGLES2, OpenGLES3, OpenGLCore or Vulkan.
		if(Mathf.Approximately(captureResolutionScale, 1f) == false && 
			SystemInfo.graphicsDeviceType != UnityEngine.Rendering.GraphicsDeviceType.OpenGLES2 &&
			SystemInfo.graphicsDeviceType != UnityEngine.Rendering.GraphicsDeviceType.OpenGLES3 &&
			SystemInfo.graphicsDeviceType != UnityEngine.Rendering.GraphicsDeviceType.OpenGLCore &&
			SystemInfo.graphicsDeviceType != UnityEngine.Rendering.GraphicsDeviceType.Vulkan)
		{
			SystemHelper.writeStringToFile(captureDirectoryRoot + "flip.txt", string.Empty);
		}

		Application.logMessageReceived += this.HandleLog;
		SingletonMono<AutotestScriptController>.instance.gifCaptureAction = new System.Action<string>(forceCapture);

		// Set last so no capture or dump can start against half-built state.
		doCapture = true;

		MDebug.LogGreen("GIF CAPTURE IS ACTIVE");
	}

	void OnDestroy()
	{
		if(renderTextures != null)
		{
			for(int i = renderTextures.Count - 1; i >= 0; i--)
			{
				Destroy(renderTextures[i]);
			}
			renderTextures.Clear();
			renderTextures = null;
		}

		if(renderTextureReader != null)
		{
			Destroy(renderTextureReader);
			renderTextureReader = null;
		}

		if(textureWriter != null)
		{
			Destroy(textureWriter);
			textureWriter = null;
		}

		// Unhooking stops Unity from calling HandleLog on a destroyed component.
		Application.logMessageReceived -= this.HandleLog;
	}

	void Update()
	{
		if(doCapture == false || doingCopy == true)
		{
			return;
		}

		// CaptureScreenshot sets lastCaptureTime before its first yield, so each elapsed interval
		// starts only one coroutine.
		if(Time.time - lastCaptureTime >= delayBetweenCaptures)
		{
			StartCoroutine(CaptureScreenshot());
		}
	}

	public void forceCapture(string logString)
	{
		MDebug.LogGreen("forceCapture: " + logString);
		MDebug.LogGreen("doCapture: " + doCapture);
		MDebug.LogGreen("doingCopy: " + doingCopy);
		if(doCapture == false || doingCopy == true)
		{
			return;
		}

		doingCopy = true;

		// The stack-trace slot of error.txt receives the literal "scripted tester".
		StartCoroutine(WriteAllRenderTexturesToDisk(logString, "scripted tester"));
	}

	private void HandleLog(string logString, string stackTrace, LogType type)
	{
		if(doCapture == false || doingCopy == true)
		{
			return;
		}

		// Warnings and ordinary logs never trigger a dump. doingCopy is set before the coroutine
		// starts, so errors logged during the dump do not start another one.
		if(type == LogType.Assert || type == LogType.Error || type == LogType.Exception)
		{
			doingCopy = true;
			StartCoroutine(WriteAllRenderTexturesToDisk(logString, stackTrace));
		}
	}

	private IEnumerator CaptureScreenshot()
	{
		lastCaptureTime = Time.time;

		yield return new WaitForEndOfFrame();
		while (!doCapture)
		{
			yield return null;
		}

		// The slot is claimed and the index advanced before the blit. With 30 slots, a capture at
		// index 29 fills slot 29 and sets the index back to 0.
		RenderTexture currentRenderTexture = renderTextures[nextCaptureIndex];

		totalFramesCaptured++;

		nextCaptureIndex++;
		if(nextCaptureIndex >= renderTextures.Count)
		{
			nextCaptureIndex = 0;
		}

		if(Mathf.Approximately(captureResolutionScale, 1f))
		{
			//--- Simplest case - we're doing full resolution.

			Graphics.Blit(null, currentRenderTexture, Vector2.one, Vector2.zero);
		}
		else
		{
			//--- I don't want to do Graphics.CopyTexture here since you cannot (on iOS) directly copy a buffer to a texture.

			//--- however, when you do WhichBuffer->Texture2D, then a Texture2D->RenderTexture, you seem to be subject to graphic driver smoothing - this is much slower at copying so is 
			//--- basically unusable unless testbot mode.

			//--- Therefore we go WhichBuffer->RenderTextureReader->RenderTarget.
			Graphics.Blit(null, renderTextureReader, Vector2.one, Vector2.zero);
			Graphics.Blit(renderTextureReader, currentRenderTexture, Vector2.one, Vector2.zero);
		}
	}

	/// <summary>
	/// Starts one extra capture, which is not subject to Update's doingCopy check, then waits two
	/// frames so that capture's end-of-frame blit has landed before the ring is read.
	/// </summary>
	private IEnumerator WriteAllRenderTexturesToDisk(string logString, string stackTrace)
	{
		yield return null;

		//--- This frame will inevitably be broken - however, I cannot get graphics buffer data *fast* without executing a blit each time

		//--- the bad res frame can be optionally discarded in the script, but it'll also arrive in the buffer anyway due to the coroutine

		//--- capture; since the current game buffer is not available. I think it's just better to capture once here, then cut out the unwanted frames.

		StartCoroutine(CaptureScreenshot());
		yield return null;
		yield return null;
		
		// Folders are named 000/, 001/ and so on from nextGifFolderIndex.
		string directory = string.Format("{0}{1:000}/", captureDirectoryRoot, nextGifFolderIndex);
		Directory.CreateDirectory(directory);

		File.WriteAllText(directory + "error.txt", logString + "\n" + stackTrace);

		// Five captures in a 30-slot ring give a length of 5; once the ring is full, the length is
		// 30.
		int length = Mathf.Min(renderTextures.Count, totalFramesCaptured);
		for(int i = 0; i < length; i++)
		{
			// Walks backwards from the newest frame and names files from length-1 down, so 000.png
			// is the oldest. With 30 slots and the index at 4, i=0 reads slot 3 into 029.png, and
			// i=4 wraps -1 to slot 29 and writes 025.png.
			int index = nextCaptureIndex - 1 - i;
			if(index < 0)
			{
				index += renderTextures.Count;
			}

			string filename = string.Format("{0}{1:000}.png", directory, length - i - 1);
			WriteRenderTextureToDisk(renderTextures[index], filename);
		}

		nextGifFolderIndex++;

		// Clearing the flag lets Update resume filling the ring from where it stopped.
		doingCopy = false;
	}

	private void WriteRenderTextureToDisk(RenderTexture renderTexture, string filename)
	{
		// ReadPixels copies from the active render target at the writer's size, which matches the
		// ring textures. The PNG is encoded and written synchronously, then the active target is
		// reset.
		RenderTexture.active = renderTexture;
		textureWriter.ReadPixels(new Rect(0, 0, textureWriter.width, textureWriter.height), 0, 0);
		byte[] bytes = textureWriter.EncodeToPNG();
		File.WriteAllBytes(filename, bytes);

		RenderTexture.active = null;
	}
}
