/*
 * Captures part of the UI as an image using the level editor's snapshot camera. textureFromUIRect
 * renders the camera's full view into a temporary render texture and reads back only the pixels
 * under the given RectTransform. snapshotUIRect writes that texture to a PNG file, replacing any
 * existing file, then destroys the texture.
 */
using System.IO;
using UnityEngine;

public sealed class LevelEditorSnapshotMaker {


  public static void snapshotUIRect(RectTransform uiRect, string path) {

    Texture2D capturedTexture = textureFromUIRect(uiRect);

    byte[] bytes = capturedTexture.EncodeToPNG();
    
    MDebug.Log("[LevelEditorSnapshotMaker] Capturing to: " + path);

    if (File.Exists(path)) {
      File.Delete(path);
    }

    File.WriteAllBytes(path, bytes);
    
    Object.Destroy(capturedTexture);
    capturedTexture = null;
  }

  /// <summary>
  /// Returns null when there is no snapshot camera; otherwise the caller owns the returned texture
  /// and must destroy it. The camera renders at its pixel size with a 24-bit depth buffer and 4x
  /// antialiasing. Its target is reset right after Render so it no longer draws into the temporary
  /// texture.
  /// </summary>
  public static Texture2D textureFromUIRect(RectTransform uiRect) {
    Camera cam = LevelEditorController.snapCam();
    
    if (cam == null) return null;

    TextureFormat aTextureFormat = TextureFormat.RGB24;

    Rect packRect = LevelEditorSnapshotMaker.rectTransformToScreenRect(uiRect);
    int layer = cam.pixelWidth;
    int pixelHeight = cam.pixelHeight;

    RenderTexture renderTexture = new RenderTexture(layer, pixelHeight, 24);
    renderTexture.name = "LevelEditorSnapshot RenderTexture";
    renderTexture.antiAliasing = 4;
    cam.targetTexture = renderTexture;
    cam.Render();

    cam.targetTexture = null;

    // ReadPixels reads from the active render texture, so it is set just before the read and
    // cleared afterwards.
    RenderTexture.active = renderTexture;
    Texture2D texture = new Texture2D((int)packRect.width, (int)packRect.height, aTextureFormat, false);
    texture.ReadPixels(packRect, 0, 0);
    Object.Destroy(renderTexture);
    renderTexture = null;
    RenderTexture.active = null;

    return texture;
  }

  /// <summary>
  /// Projects world corners 0 (bottom-left) and 2 (top-right) through the snapshot camera. For
  /// example, screen points (100,50) and (300,150) give a 200 by 100 rect at (100,50).
  /// </summary>
  public static Rect rectTransformToScreenRect(RectTransform uiRect) {
    Camera cam = LevelEditorController.snapCam();

    Vector3[] corners = new Vector3[4];
    uiRect.GetWorldCorners(corners);

    Vector3 screenBL = cam.WorldToScreenPoint(corners[0]);
    Vector3 screenTR = cam.WorldToScreenPoint(corners[2]);

    float screenX = screenBL.x;
    float screenY = screenBL.y;
    float width = (screenTR.x - screenBL.x);
    float height = (screenTR.y - screenBL.y);

    return new Rect(screenX, screenY, width, height);
  }




}
