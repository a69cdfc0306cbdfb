/*
 * Toggles a chest's open and closed objects so that one shows at a time, or hides both.
 */
using UnityEngine;

[System.Serializable]
public sealed class ChestObjectSwap
{
    public BoxType type;
    public GameObject open;
    public GameObject closed;

    public void openChest(bool isOpen)
    {
        open.SetActive(isOpen);
        closed.SetActive(!isOpen);
    }

    public void hide()
    {
        open.SetActive(false);
        closed.SetActive(false);
    }
}
