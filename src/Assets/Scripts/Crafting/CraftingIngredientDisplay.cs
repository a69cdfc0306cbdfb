/*
 * Shows one crafting ingredient's name, icon and owned count, and greys out the listed images when
 * none are owned. showIngredient must run before updateDisplay, since updateDisplay reads the
 * ingredient it stores; an ID the controller cannot resolve hides the whole display instead.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public sealed class CraftingIngredientDisplay : MonoBehaviour
{
    public SVGImporter.SVGImage icon;
    public Text nameLabel;
    public Text countLabel;
    public SVGImporter.SVGImage[] itemsToDesaturate;

    public Material desaturationMaterial;

    private Material thisDesaturationMaterial;
    private const float DesaturationValue = 0.95f;

    private CraftingIngredient myIngredient;

    public void updateDisplay()
    {
        nameLabel.text = myIngredient.localizedName();
        icon.vectorGraphics = myIngredient.svg();

        int count = myIngredient.count();

        countLabel.text = String.Format("x{0}", count);

        bool isDesaturated = (count == 0);

        updateDesaturation(isDesaturated);
    }

    public void showIngredient(string itemID)
    {
        CraftingIngredient ingredient = CraftingController.instance.ingredientWithID(itemID);
        if (ingredient == null)
        {
            gameObject.SetActive(false);
            return;
        }

        myIngredient = ingredient;
        updateDisplay();
    }

    void updateDesaturation(bool isDesaturated)
    {
        //Initialize the material if needed
        if (thisDesaturationMaterial == null)
        {
            // The material is copied once per display, so setting its saturation leaves the shared
            // template material unchanged.
            thisDesaturationMaterial = new Material(desaturationMaterial);
            thisDesaturationMaterial.SetFloat("_Saturation", DesaturationValue);
        }
        for (int i = 0; i < itemsToDesaturate.Length; i += 1)
        {
            // A null material puts each image back on its default material when the count is above
            // zero.
            itemsToDesaturate[i].material = isDesaturated ? thisDesaturationMaterial : null;
        }
    }
}
