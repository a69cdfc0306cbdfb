/*
 * Switches one SVG image between a standard graphic and an event graphic. Gameplay elements
 * refresh themselves on enable, using the level that PlaytimeOverseer reports and asking
 * EventsController whether it is inside a special event. Other elements change only when a caller
 * invokes one of the updateUIElement overloads.
 */
using SVGImporter;
using UnityEngine;

public class EventPaletteSwapUI : MonoBehaviour
{
    [Header("UI Elements")]
    public SVGImage UIElement;
    public SVGAsset standardSVG;
    public SVGAsset eventSVG;
    [Header("Configuration")]
    [Tooltip("Mark true if element shows whilst a level is being played")]
    public bool isGameplayElement;

    /// <summary>
    /// The last level shown, so re-enabling for the same level skips the event lookup.
    /// </summary>
    LevelMeta storedLevel;

    void OnEnable()
    {
        if (isGameplayElement)
        {
            LevelMeta theCurrentLevel = PlaytimeOverseer.instance.currentLevel();
            if (theCurrentLevel != storedLevel)
            {
                updateUIElement(theCurrentLevel);
                storedLevel = theCurrentLevel;
            }
        }
    }

    public void updateUIElement(LevelMeta level)
    {
        bool isEventLevel = EventsController.instance.isInsideSpecialEvent(level);
        updateUIElement(isEventLevel);
    }

    public void updateUIElement(bool isEventLevel)
    {
        UIElement.vectorGraphics = isEventLevel ? eventSVG : standardSVG;
    }
}
