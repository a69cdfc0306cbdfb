using UnityEngine;

public sealed class PleaseWaitPanel : MonoBehaviour {
    public static void show() {
        // Let the closebutton know that it might first have to shift
        // upwards in order to get displayed on top of the popup.
        CloseButton.shiftPositionInHierarchy();

        MenuController.showUI("PleaseWait", null);
    }

    public static void hide() {
        // Must use the same UI name as show.
        MenuController.hideUI("PleaseWait");
    }
}
