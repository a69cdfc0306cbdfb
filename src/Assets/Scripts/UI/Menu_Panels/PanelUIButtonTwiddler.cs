/*
 * Holds one panel's settings for the shared top bar, bottom bar and cameras, and applies them each
 * time the panel is about to move in or show again. Each group is applied only if its singleton
 * exists, so a panel can appear in a scene that lacks one of them. By default the inspector shows
 * navigation buttons, backdrops and the map camera, and hides pause, score, game buttons, depth
 * meter and the game camera.
 */
using UnityEngine;

public sealed class PanelUIButtonTwiddler : MonoBehaviour
{
    [Header("Top Bar")]
    public bool showPause;
    public bool showScore;
    public bool showTopNavButtons = true;
    public bool showTopBarBackdrop = true;

    [Header("Bottom Bar")]
    public bool showBottomGameButtons;
    public bool showBottomNavButtons = true;
    public bool showDepthMeter;
    public bool showBottomBarMapBackdrop = true;

    [Header("Cameras")]
    public bool showGameCamera;
    public bool showMapCamera = true;

    public void panelWillMoveIn()
    {
        applySettings();
    }

    public void panelWillReShow()
    {
        applySettings();
    }

    private void applySettings()
    {
        if (SingletonMono<TopBar>.instance != null)
        {
            TopBar.showPause(showPause);
            TopBar.showScore(showScore);
            TopBar.showNavButtons(showTopNavButtons);
            TopBar.showBarBackdropMenu(showTopBarBackdrop);
        }

        BottomBar bottomBar = SingletonMono<BottomBar>.instance;
        if (bottomBar != null)
        {
            BottomBar.showGameButtons(showBottomGameButtons);
            BottomBar.showNavButtons(showBottomNavButtons);
            BottomBar.showDepthMeter(showDepthMeter);
            // The bottom bar's map backdrop is optional and is left alone when unassigned.
            if (bottomBar.barBackdropMap != null)
            {
                bottomBar.barBackdropMap.SetActive(showBottomBarMapBackdrop);
            }
        }

        if (SingletonMono<GameCamera>.instance != null)
        {
            Camera gameCamera = GameCamera.camera();
            if (gameCamera != null)
            {
                gameCamera.enabled = showGameCamera;
            }
        }

        MapController mapController = SingletonMono<MapController>.instance;
        // The map is switched through enableMap only when a map camera is assigned.
        if (mapController != null && mapController.mapCamera != null)
        {
            mapController.enableMap(showMapCamera);
        }
    }
}
