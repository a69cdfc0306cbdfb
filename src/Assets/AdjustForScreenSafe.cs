/*
 * Scales a RectTransform by the inverse of the screen-safe controller's scale. On iPhone X, or
 * when the editor simulates one, it also insets the rect by the device safe area. This runs at
 * Start and again on each ScreenResolutionChanged notification.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class AdjustForScreenSafe : MonoBehaviour
{
	RectTransform myRect;
	float screenPercentage;
	float scale = 1;

    public bool adhereToScreenSpace = true;

	void Start () 
	{
		UpdateDisplay();
		
		NotificationServer.instance.addObserver (gameObject, "ScreenResolutionChanged", UpdateDisplay);
	}

	void OnDestroy()
	{
		NotificationServer.instance.removeObserver (gameObject, "ScreenResolutionChanged");
	}

	void UpdateDisplay()
	{
		if (myRect == null) 
		{
			myRect = GetComponent<RectTransform> ();
		}

		screenPercentage = SingletonMono<MenuController>.instance.screenSafeController.scale;
		if (Mathf.Approximately(screenPercentage, 1.0f)) 
		{ 
			scale = 1.0f;
		} 
		else 
		{
			// Inverse scale plus a 0.01 margin, so a scale of 0.8 gives 1/0.8 + 0.01 = 1.26.
			scale = (1.0f / screenPercentage) + 0.01f;
		}

		myRect.localScale = new Vector3(scale, scale, 1);
        if (ScreenSafeController.editorFakeIphoneX || DeviceInfo.isIPhoneX()) 
        {
            SetiPhoneXSafeArea(myRect, adhereToScreenSpace);
        }
        else 
        {
            ResetRect(myRect);
        }
	}

	public void SetiPhoneXSafeArea(RectTransform theRect, bool invert = false)
	{
        // Each inset is halved and divided by the rect's scale, so localScale must already be set.
        // With invert the offsets turn negative, so a left inset of 88 at scale 1.26 gives
        // -88/2.52 ≈ -34.9.
        int invertScale = invert ? -1 : 1;
        float vertScale = SingletonMono<MenuController>.instance.verticalScaleFactor();
		SetRect(theRect,
            DeviceInfo.SafeScreenInsetLeft / (2 * invertScale * theRect.localScale.x),
            DeviceInfo.SafeScreenInsetTop / (vertScale * 2 * invertScale * theRect.localScale.y),
            DeviceInfo.SafeScreenInsetRight / (2 * invertScale * theRect.localScale.x),
            DeviceInfo.SafeScreenInsetBottom / (vertScale * 2 * invertScale * theRect.localScale.y));
    }

	void SetRect(RectTransform theRect, float left, float top, float right, float bottom)
	{
		theRect.offsetMin = new Vector2(left, bottom);
		// offsetMax is positive outward from the top-right anchor, so right and top are negated to
		// move the edges inward.
		theRect.offsetMax = new Vector2(-right, -top);
	}

	void ResetRect(RectTransform theRect)
	{
		theRect.offsetMin = new Vector2(0, 0);
        theRect.offsetMax = new Vector2(0, 0);
	}
}
