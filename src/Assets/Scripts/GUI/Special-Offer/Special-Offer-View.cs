/*
 * Shows one special offer in a single shop button: when the panel moves in, it records a view for
 * this session, loads the controller's item and timer into the button and redraws it; a finished
 * purchase triggers the shared close button.
 */
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Core;

public sealed class SpecialOfferPanel : MonoBehaviour
{
	#region Functions

	#region Public Functions

	[Header("Shop Items")]
	public ShopBundleButton shopButtonTemplate;

	public static void showOffer()
	{
		MenuController.showUI( "SpecialOfferPanel", null);
	}


	//Force a certain item to display always.
	public void forceItemChange( string itemID)
	{
		// Passes the requested ID here, where updateShopItems passes null and leaves the choice to
		// the controller.
		EconomyItem item = SingletonMono<SpecialOfferController>.instance.itemToShow(itemID);

		shopButtonTemplate.theItem = item;
		shopButtonTemplate.miniShop = true;
		shopButtonTemplate.timer = SpecialOfferController.specialOfferTimer();

		// Redraw only after the item, mode and timer are all set.
		shopButtonTemplate.resetDisplay();	
	}

	public void panelWillMoveIn()
	{
		SpecialOfferController.specialOfferWasViewedThisSession();
		updateShopItems();
	}

	public void ShopButtonDidCompleteTransaction()
	{
		SingletonMono<CloseButton>.instance.closeButtonWasPressed();
	}
		
	#endregion

	#region Private Functions

	void updateShopItems()
	{
		EconomyItem item = SingletonMono<SpecialOfferController>.instance.itemToShow(null);
			
		shopButtonTemplate.theItem = item;
		shopButtonTemplate.miniShop = true;
		shopButtonTemplate.timer = SpecialOfferController.specialOfferTimer();

		shopButtonTemplate.resetDisplay();

	}
	#endregion

	#endregion
}
