/*
 * Keeps the playfield backdrop in step with the current theme and with notifications. Start
 * subscribes to six notifications, sets the backdrop's local x to zero and applies the theme.
 * resetTheme swaps the backdrop and cutout graphics, snaps the darkening animation back and
 * switches off the disco and galactic effects, which otherwise stay on until LevelDidEnd.
 * darkenBackground plays the darkening forward, or plays it in reverse only if it has already gone
 * forward, and hasAnimated tracks which of these applies.
 */
using UnityEngine;
using SVGImporter;

public sealed class PlayfieldBackdropController : MonoBehaviour
{
	public SVGRenderer backdrop = null;
	public SVGRenderer cutOutOverlay = null;
	public SimpleAnimator darkenBackDropAnimator = null;
	public GameObject discoEventEffects = null;
	public GameObject galacticEventEffects = null;

	/// <summary>
	/// Set when darkening plays forward and cleared by resetMaterialAnimation, so a false note only
	/// reverses a darkening that actually ran.
	/// </summary>
	private bool hasAnimated = false;

	void Start()
	{
		NotificationServer.instance.addObserver(gameObject, "ThemeDidChange", resetTheme);
		NotificationServer.instance.addObserver(gameObject, "DocBlockDarkenTheme", darkenBackground);
		NotificationServer.instance.addObserver(gameObject, "SwapFrameSortingLayer", setFrameSortingLayer);
		NotificationServer.instance.addObserver(gameObject, "turnOnDiscoPartyEffects", turnOnDiscoEffects);
		NotificationServer.instance.addObserver(gameObject, "turnOnGalacticEffects", turnOnGalacticEffects);
		NotificationServer.instance.addObserver(gameObject, "LevelDidEnd", turnOffPlayfieldEffects);

		//Update the position incase it has changed from another view
		Vector3 controllerPosition = this.backdrop.transform.localPosition;
		controllerPosition.x = 0;
		this.backdrop.transform.localPosition = controllerPosition;

		resetTheme();
	}

	void OnDestroy()
	{
		NotificationServer.instance.removeObserver(gameObject, "ThemeDidChange");
		NotificationServer.instance.removeObserver(gameObject, "DocBlockDarkenTheme");
		NotificationServer.instance.removeObserver(gameObject, "SwapFrameSortingLayer");
		NotificationServer.instance.removeObserver(gameObject, "turnOnDiscoPartyEffects");
		NotificationServer.instance.removeObserver(gameObject, "turnOnGalacticEffects");
		NotificationServer.instance.removeObserver(gameObject, "LevelDidEnd");
	}

	public void resetTheme()
	{
		PlayfieldTheme theTheme = TilesetController.theme();

		if(theTheme != null)
		{
			MDebug.LogGreen("RESET THEME!!!!! "+theTheme, null);
			backdrop.vectorGraphics = theTheme.svgAsset;
			cutOutOverlay.vectorGraphics = theTheme.backdropCutoutFrame;
		}

		// Graphics change only if a theme was found, but the darkening reset and the effects
		// shutdown happen either way.
		resetMaterialAnimation();

		turnOffPlayfieldEffects();
	}

	public void darkenBackground(object note)
	{
		if(darkenBackDropAnimator == null)
		{
			darkenBackDropAnimator = backdrop.GetComponent<SimpleAnimator>();
		}

		// The note must be a bool; any other payload makes this cast throw.
		bool shouldDarken = (bool)note;

		if(shouldDarken)
		{
			this.darkenBackDropAnimator.goForward();
			this.hasAnimated = true;
		}
		else if(this.hasAnimated)
		{
			// When the reverse finishes, the animator is snapped to its start and hasAnimated is
			// cleared, so a repeated false note does nothing.
			this.darkenBackDropAnimator.goReverse(()=>
			{
				resetMaterialAnimation();
			});
		}
	}

	private void resetMaterialAnimation()
	{
		this.darkenBackDropAnimator.stopAndMoveToFront();
		this.hasAnimated = false;
	}

	private void setFrameSortingLayer(object note)
	{
		// The note must be a string holding the sorting layer name for the cutout frame; any other
		// payload makes this cast throw.
		string sortingLayerName = (string)note;

		this.cutOutOverlay.sortingLayerName = sortingLayerName;
	}

	private void turnOnDiscoEffects()
	{
		this.discoEventEffects.SetActive(true);
	}

	private void turnOnGalacticEffects()
	{
		this.galacticEventEffects.SetActive(true);
	}

	private void turnOffPlayfieldEffects()
	{
		this.discoEventEffects.SetActive(false);
		this.galacticEventEffects.SetActive(false);
	}
}
