/*
 * Runs the boot screen. The zipper graphics open in step with bootstrap progress notifications,
 * and the logos reparent, sparkle and rotate as progress passes set thresholds. finishLoad fades
 * the panel and destroys its root UI. Both the fade callback and a timer can trigger the
 * destruction, and a flag makes it happen only once.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class BootLoadingPanel : MonoBehaviour 
{
	public SimpleAnimator fadeAnimation;
	public GameObject rootUIObjectToDestroy;
    public static GameObject bootUI = null;
	public Animator[] logoAnimations;	

	public RectTransform zipperTop;
	public RectTransform zipperBottom;
	public RectTransform zipperMask;
	public RectTransform companyLogos;

	public float zipperEndOffset = -800;
	public float maskSizeIncrease = 500;

	float zipperStartY;
	float zipperEndY;

	bool didCompleteSuccessfully;

    [Header("Logo Rotations")]
    public AnimationCurve rotationCurve;
    public Transform hipsterParent;
    public Vector3 hipsterTargetRotation;
    public Transform mightyParent;
    public Vector3 mightyTargetRotation;

    private const float LogoAnimStart = 0.3f;
    private const float LogoAnimEnd = 0.8f;

    public static void closeBootUI()
    {
        var boot = FindObjectOfType<BootLoadingPanel>();
        if (boot != null)
        {
            boot.finishLoad();
        }
    }

    // Use this for initialization
    void Awake () 
	{
		fadeAnimation.moveToFront ();

		// calculate the zipper desired values
		var scaler = GetComponent<UnityEngine.UI.CanvasScaler>();
		var ratio = scaler.referenceResolution.x / scaler.referenceResolution.y;

		var screenRatio = (float)Screen.width / (float)Screen.height;

		var ratioOffset = screenRatio / ratio;

		// The positions scale with screen aspect against the reference. For example, a 1080x1920
		// reference on a 1080x2340 screen gives ratioOffset ≈ 0.82, start ≈ 443 and end ≈ -443 +
		// zipperEndOffset.
		zipperStartY = scaler.referenceResolution.x * ratioOffset / 2;
		zipperEndY = zipperStartY * -1 + zipperEndOffset;

		zipperMask.sizeDelta = new Vector2 (zipperMask.sizeDelta.x, scaler.referenceResolution.x * ratioOffset + maskSizeIncrease);

		// register for callbacks
        NotificationServer.instance.addObserver (gameObject, "BootstrapProgressUpdateNotification", BootstrapProgressUpdateNotification);
        // Applies progress 0 at once, so the zipper sits at its start position before any
        // notification.
        BootstrapProgressUpdateNotification(0f);
	}

	void OnDestroy()
	{
        NotificationServer.instance.removeObserver (gameObject, "BootstrapProgressUpdateNotification");
	}

	public void finishLoad()
	{
		startAnimation ();

		// Fires 0.1s after the fade's duration. If the fade callback already destroyed the UI, the
		// flag makes this a no-op.
		AnimationHelper.playAfterDelay (SingletonMono<AnimationHelper>.instance, fadeAnimation.duration + 0.1f, deactivateFallback);
	}

	void startAnimation()
	{
		// Reset so that whichever call comes first, the animation's or the timer's, does the
		// destruction.
		didCompleteSuccessfully = false;
		fadeAnimation.moveToFront ();
		fadeAnimation.restartAnimation (true, deactivateFallback);
	}

	void deactivateFallback()
	{
		if (didCompleteSuccessfully) 
		{
		    return;
		}

		rootUIObjectToDestroy.SetActive (false);
		GameObject.Destroy (rootUIObjectToDestroy);

		didCompleteSuccessfully = true;
	}

	void BootstrapProgressUpdateNotification (object note)
	{
		float progress = (float)note;

		// update the zipper positions
		float value = Mathf.Lerp(zipperStartY, zipperEndY, progress);

		zipperTop.anchoredPosition = new Vector2 (zipperTop.anchoredPosition.x, value);
		zipperMask.anchoredPosition = new Vector2 (zipperMask.anchoredPosition.x, value);

		// The bottom half moves opposite to the top, offset by half the mask height.
		zipperBottom.anchoredPosition = new Vector2 (zipperBottom.anchoredPosition.x, zipperMask.sizeDelta.y / 2 - value);

		// if the zipper is past the logos, move them up to the top zipper
		if (progress > LogoAnimStart)
		{
			companyLogos.SetParent (zipperTop);
		}

        // animate the sparkles
        if (progress > 0.65f)
        {
			for (int i = 0; i < logoAnimations.Length; i++) 
			{
				if (logoAnimations [i].isActiveAndEnabled) 
				{
					logoAnimations [i].Play ("PiffleLogoBootAnimation");
				}
			}
        }

        if (progress > LogoAnimStart)
        {
            // lerp logo rotations
            progress = Mathf.Clamp01((progress - LogoAnimStart) / (LogoAnimEnd - LogoAnimStart));
            hipsterParent.localEulerAngles = Vector3.Lerp(Vector3.zero, hipsterTargetRotation, rotationCurve.Evaluate(progress));
            mightyParent.localEulerAngles = Vector3.Lerp(Vector3.zero, mightyTargetRotation, rotationCurve.Evaluate(progress));
        }
	}
}
