/*
 * Introduces crafting by showing the first ingredient's icon as the panel comes in; continuing
 * sets a PlayerPrefs flag to 1 and clears the menus back to main.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class CraftingIntroPanel : MonoBehaviour
{
    public SVGImporter.SVGImage ingredientIcon;

    public void panelWillMoveIn()
    {
        string ingredientId = CraftingController.instance.firstIngredient();
        MDebug.LogPink("INGREDIENT " + ingredientId);
        CraftingIngredient ingredient = CraftingController.instance.ingredientWithID(ingredientId);
        ingredientIcon.vectorGraphics = ingredient.svg(); 
    }

    public void continueButtonWasPressed()
    {
        PlayerPrefs.SetInt("craftingButtonTutorialNeedsToBeShown", 1);
        MenuController.clearToMain();
    }

    public void panelWillMoveOut()
    {

    }
}
