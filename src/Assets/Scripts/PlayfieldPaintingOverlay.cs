/*
 * Raises an overlay mesh in steps as paint blocks are destroyed, easing it toward a target height
 * each frame. initialiseYPositions turns the inspector heights into centre positions. Each
 * PaintBlockDestroyed notification moves the target a further sixteenth of the way from start to
 * end. LevelDidReset, and each enable, hide the overlay and place it below the start. Update eases
 * the overlay only while it is active.
 */
using UnityEngine;

public sealed class PlayfieldPaintingOverlay : MonoBehaviour
{
	const float ExtraOffset = 3f;
	/// <summary>
	/// This is the number of blocks needed to reach the end height; any further blocks are clamped
	/// to it.
	/// </summary>
	const float Steps = 16f;

	#region animation

	[Header("Overlay")]
	public Transform overlay;
	public MeshFilter overlayFilter;

	float paintBlockCount;

	[Header("Position in World")]
	public float yPositionStart;
	public float yPostionEnd;

	float yStart;
	float yEnd;
	float yReset;

	[Header("Animation")]
	public float easingTime = 1f;
	Vector3 easeVelocity = Vector3.zero;
	Vector3 overlayTarget;

	#endregion

	#region monobehaviour

	void OnEnable()
	{
		initialiseYPositions();
		resetOverlay();

		NotificationServer.instance.addObserver(gameObject, "PaintBlockDestroyed", fillOverlay);
		NotificationServer.instance.addObserver(gameObject, "LevelDidReset", resetOverlay);
	}

	private void OnDisable()
	{
		NotificationServer.instance.removeObserver(gameObject, "PaintBlockDestroyed");
		NotificationServer.instance.removeObserver(gameObject, "LevelDidReset");
	}

	private void Update()
	{
		if(this.overlay.gameObject.activeSelf)
		{
			this.overlay.localPosition = Vector3.SmoothDamp(this.overlay.localPosition, this.overlayTarget, ref this.easeVelocity, this.easingTime);
		}
	}
	#endregion

	#region private methods

	void fillOverlay()
	{
		if(!this.overlay.gameObject.activeSelf)
		{
			this.overlay.gameObject.SetActive(true);
		}

		paintBlockCount += 1;

		// For example, with yStart 0 and yEnd 8, four blocks give 4/16 = 0.25, so the target is 2;
		// if the result lands exactly on yEnd, it is pushed 3 units beyond it.
		float yOffset = Mathf.Lerp(yStart, yEnd, Mathf.Clamp01(paintBlockCount / Steps));
		if(yOffset == this.yEnd)
		{
			yOffset += ExtraOffset;
		}

		updateOverlayTarget(yOffset);
	}

	void resetOverlay()
	{
		paintBlockCount = 0f;

		updateOverlayTarget(yReset);

		this.overlay.gameObject.SetActive(false);
		// The position is snapped rather than eased, so the overlay does not slide from its old
		// height the next time it is shown.
		this.overlay.localPosition = this.overlayTarget;
	}

	void updateOverlayTarget(float yPosition)
	{
		// Only y changes; the target keeps the overlay's current x and z.
		Vector3 target = this.overlay.localPosition;
		this.overlayTarget = target;

		this.overlayTarget.y = yPosition;
	}

	void initialiseYPositions()
	{
		Bounds meshBounds = overlayFilter.mesh.bounds;
		// This is half the mesh's height after scaling: for example, extents.y 2 at scale 1.5
		// gives 3. Taking it away from the inspector heights puts the mesh's top edge there when
		// the mesh is centred on its pivot.
		float centreOffset = this.overlay.transform.localScale.y * meshBounds.extents.y;

		this.yStart = this.yPositionStart - centreOffset;
		// The reset height sits ExtraOffset below the start, so a reset overlay starts out of view
		// below its first step.
		this.yReset = this.yStart - ExtraOffset;

		this.yEnd = this.yPostionEnd - centreOffset;
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.cyan;
		// The spheres mark the raw inspector start and end heights at world x and z of zero.
		Gizmos.DrawSphere(new Vector3(0f, this.yPositionStart, 0f), 0.3f);

		Gizmos.color = Color.green;
		Gizmos.DrawSphere(new Vector3(0f, this.yPostionEnd, 0f), 0.3f);
	}
	#endregion
}
