/*
 * Chooses the CanvasScaler match mode from the screen's aspect ratio and reports changes through a
 * ScreenResolutionChanged notification. bootstrap records the canvas width, applies the scaler and
 * posts once. Update does nothing until then, and afterwards repeats both whenever the canvas
 * width changes.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class ResolutionController : BootableMonoBehaviour
{
    public static bool isWideScreen { get; private set; }
    public static bool isSuperThin { get; private set; }

    private float screenWidth;
    private RectTransform canvasRect;
    private CanvasScaler scaler;
    private bool didBoot;

    /// <summary>
    /// 9:16 as width over height; for example 1080x2340 gives about 0.46, which counts as super
    /// thin.
    /// </summary>
    const float superThinMinRatio = .5625f;

    public override void bootstrap(System.Action completion)
    {
        canvasRect = SingletonMono<MenuController>.instance.GetComponent<RectTransform>();
        screenWidth = canvasRect.rect.width;
        didBoot = true;
        this.updateUIScaler();
        NotificationServer.instance.postNotification("ScreenResolutionChanged");

        completion();
    }

    public void updateUIScaler()
    {
        if (scaler == null)
        {
            scaler = SingletonMono<MenuController>.instance.GetComponent<CanvasScaler>();
        }

        float ratio = ((float)Screen.width/(float)Screen.height);
        // Landscape matches height and portrait matches width; a square screen, with a ratio of
        // exactly 1, counts as portrait.
        if (ratio > 1)
        {
            scaler.matchWidthOrHeight = 1;
            isWideScreen = true;
        }
        else
        {
            scaler.matchWidthOrHeight = 0;
            isWideScreen = false;
        }

        isSuperThin = ratio < superThinMinRatio;
    }

    void Update()
    {
        if (!didBoot)
        {
            return;
        }

        if (!Mathf.Approximately(screenWidth, canvasRect.rect.width))
        {
            screenWidth = canvasRect.rect.width;
            this.updateUIScaler();
            NotificationServer.instance.postNotification("ScreenResolutionChanged");
        }
    }
}
