/*
 * Captures a camera's render or the current screen into a PNG in the documents folder and hands
 * that same file to the Android native share sheet. Capture runs as a coroutine on the singleton:
 * it waits for the end of the frame, reads pixels into a texture, overwrites the fixed file, frees
 * its textures and reports success to the callback. ShareScreenshot reads the same fixed path, so
 * it should run after a capture has reported true.
 */
using System.Collections;
using System.IO;
using UnityEngine;

public sealed class ShareController : SingletonMono<ShareController>
{
   #region Properties

   private const string captureFilename = "ShareImage.png";

   #endregion


   #region API

   /// <summary>
   /// Reads an environment flag that defaults to false, rather than checking the running platform.
   /// </summary>
   public static bool IsSupportedPlatform ()
   {
      return EnvironmentController.boolForKey ("enable share button", false);
   }


   /// <summary>
   /// Passing no camera makes the coroutine read the current screen at full screen size.
   /// </summary>
   public static void CaptureScreenshot (System.Action<bool> completionCallback)
   {
      CaptureScreenshot (null, Screen.width, Screen.height, completionCallback);
   }


   public static void CaptureScreenshot (Camera cameraToCapture, System.Action<bool> completionCallback)
   {
      CaptureScreenshot (cameraToCapture, Screen.width, Screen.height, completionCallback);
   }


   public static void CaptureScreenshot (Camera cameraToCapture, int captureWidth, int captureHeight, System.Action<bool> completionCallback)
   {
      instance.StartCoroutine (instance.DoCaptureScreenshot (cameraToCapture, captureWidth, captureHeight, completionCallback));
   }


   public static void ShareScreenshot (string shareText)
   {
      string shareUrl = string.Empty;
      // The URL stays empty unless the environment enables it; the lookup itself defaults to null.
      if (EnvironmentController.boolForKey ("include url with share", false))
      {
         shareUrl = EnvironmentController.stringForKey ("share url", null);
      }

      MDebug.Log ("[ShareController] ShareScreenshot - shareText: " + shareText + ", shareUrl: " + shareUrl);

      string screenshotFilePath = SystemHelper.documentFilePath (captureFilename);

      AndroidShare.showNativeShare (LocalizationController.stringForKey ("share_android_header"), shareText, shareUrl, screenshotFilePath);
   }

   #endregion


   #region Private

   private IEnumerator DoCaptureScreenshot (Camera cameraToCapture, int captureWidth, int captureHeight, System.Action<bool> completionCallback)
   {
      // Waiting until frame end lets rendering finish before ReadPixels reads the screen.
      yield return new WaitForEndOfFrame ();

      bool success = false;

      RenderTexture rt = null;
      Texture2D screenshot = null;

      try
      {
         TextureFormat textureFormat = TextureFormat.RGB24;

         if (cameraToCapture != null)
         {
            // An opaque background needs no alpha channel; any transparency keeps ARGB32 so the
            // PNG keeps it. Screen captures always use RGB24.
            textureFormat = Mathf.Approximately (cameraToCapture.backgroundColor.a, 1.0f) ? TextureFormat.RGB24 : TextureFormat.ARGB32;

            rt = new RenderTexture (captureWidth, captureHeight, 24);
            rt.name = "Share RenderTexture";
            rt.antiAliasing = 4; // MSAA 4x... Can also be 2x or 8x
            cameraToCapture.targetTexture = rt;
            cameraToCapture.Render ();

            // The camera is detached after its one manual render, and the texture is made active
            // so ReadPixels reads from it rather than the screen.
            cameraToCapture.targetTexture = null;
            RenderTexture.active = rt;
         }

         screenshot = new Texture2D (captureWidth, captureHeight, textureFormat, false);
         screenshot.ReadPixels (new Rect (0, 0, captureWidth, captureHeight), 0, 0);

         if (cameraToCapture != null)
         {
            RenderTexture.active = null;
         }

         var bytes = screenshot.EncodeToPNG ();

         string screenshotFilePath = SystemHelper.documentFilePath (captureFilename);

         MDebug.Log ("[ShareController] Capturing to: " + screenshotFilePath);

         // Any earlier capture at the fixed path is replaced.
         if (File.Exists (screenshotFilePath))
         {
            File.Delete (screenshotFilePath);
         }

         File.WriteAllBytes (screenshotFilePath, bytes);

         MDebug.Log ("[ShareController] Capturing complete");

         success = true;
      }
      catch (System.Exception e)
      {
         MDebug.LogError (string.Format ("[ShareController] DoCaptureScreenshot() failed with exception: {0}", e));

         success = false;
      }
      finally
      {
         // Textures are destroyed whether or not the capture threw, and the callback fires once
         // either way with the outcome.
         if (rt != null)
         {
            Destroy (rt);
            rt = null;
         }

         if (screenshot != null)
         {
            Destroy (screenshot);
            screenshot = null;
         }

         if (completionCallback != null)
         {
            completionCallback (success);
         }
      }
   }

   #endregion
}
