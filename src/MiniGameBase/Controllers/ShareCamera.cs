/*
 * Renders a square share image from a dedicated camera: it fills the score and level labels, swaps
 * in the given SVG, fits the canvas to the camera, then asks ShareController to capture at
 * captureWidth by captureHeight.
 */
using System;
using SVGImporter;

using UnityEngine;
using UnityEngine.UI;

public sealed class ShareCamera : SingletonMono<ShareCamera>
{
   #region API

   public Camera theCamera;

   public RectTransform canvasRect;

   public SVGImage imageSVG;

   public Text scoreLabel;

   public Text levelLabel;

   public GameObject scoreBackground;

   public GameObject levelBackground;

   public GameObject logo;


   public int captureWidth = 1024;

   public int captureHeight = 1024;


   public static void screenShot (int score, int level, SVGAsset svgAsset = null, Action<bool> completionCallback = null)
   {
      instance.takeScreenShot (score, level, svgAsset, completionCallback);
   }


   private void takeScreenShot (int score, int level, SVGAsset svgAsset = null, Action<bool> completionCallback = null)
   {
      // A negative score or level hides both backgrounds and the logo; e.g. score 1200 with level
      // -1 shows only the score text, without its background.
      bool isScoreVisible = score >= 0 && level >= 0;

      scoreLabel.text = score < 0 ? string.Empty : score.ToString ("N0");
      scoreBackground.SetActive (isScoreVisible);

      levelLabel.text = level < 0 ? string.Empty : LocalizationController.stringForKey (
         "menu_level_short").Replace ("<1>", level.ToString ());
      levelBackground.SetActive (isScoreVisible);

      logo.SetActive (isScoreVisible);

      imageSVG.vectorGraphics = svgAsset;

      // Runs before capture so the canvas fits the square view.
      adjustCamera ();

      ShareController.CaptureScreenshot (theCamera, captureWidth, captureHeight, completionCallback);
   }


   public void adjustCamera ()
   {
      if (theCamera == null)
      {
         theCamera = GetComponent<Camera> ();
      }

      // Camera should *always* be square.
      theCamera.aspect = 1.0f;

      // Get the orthographic camera size we're going to use for the share camera.
      float orthographicSize = theCamera.orthographicSize;

      // Scale the canvas so that its height matches the camera's visible height (2.0 times the orthographicSize).
      canvasRect.localScale = Vector3.one * ((orthographicSize * 2.0f) / canvasRect.sizeDelta.y);
   }

   #endregion
}
