/*
 * Checks purchases on both sides of the store. With no paying store, a shop tap and a direct
 * startPurchaseWithWaitUI call both end at PurchaseError with nothing granted or counted. With the
 * test store open on Android, the purchase count only rises once TestCompletePurchase delivers the
 * payment, and the platform is reset afterwards.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public sealed class EconomyTests : Scene
{
	[Fact]
	public void withTheStoreUnpaidAPurchaseFailsShowsTheErrorAndGrantsNothing()
	{
		boot();
		PlaytimeOverseer overseer = SingletonMono<PlaytimeOverseer>.instance;
		int coins = overseer.coinCount;
		MenuController.showUI("ShopPanel");
		FrameLoop.Run(1f);
		// Taps.tap returns whether the tap landed on the named object.
		Assert.True(Taps.tap("ShopPanel/Scroll/Content/PromotedButton(Clone)"));
		FrameLoop.Run(1f);
		Assert.Equal("PurchaseError", Player.topPanel());
		Assert.True(Taps.tap("PurchaseError"));
		FrameLoop.Run(1f);
		Assert.Equal("ShopPanel", Player.topPanel());

		string failed = null;
		bool paid = false;
		// The success callback sets paid and the failure callback records the ID; only the failure
		// may fire.
		EconomyController.startPurchaseWithWaitUI("coins_small", id => paid = true, id => failed = id);
		FrameLoop.Run(1f);
		Assert.False(paid);
		Assert.Equal("coins_small", failed);
		Assert.False(MenuController.panelIsShowing("PleaseWait"));
		Assert.Equal("PurchaseError", Player.topPanel());
		Assert.Equal(coins, overseer.coinCount);
		Assert.Equal(0, EconomyController.instance.economyItemPurchaseCount("coins_small"));
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void onAPhoneWhoseStorePaysAPurchaseIsCountedOnlyOnceThePaymentArrives()
	{
		// The finally block below closes the store and puts the platform back to LinuxPlayer.
		Application.platform = RuntimePlatform.Android;
		UnityEngine.Purchasing.UnityPurchasing.TestOpenStore();
		try
		{
			boot();
			MenuController.showUI("ShopPanel");
			FrameLoop.Run(1f);
			ShopBundleButton coinsButton = Object.FindObjectsOfType<ShopBundleButton>().First(b => b.theItem.itemID == "coins_small");
			Assert.True(Taps.tap(coinsButton.gameObject));
			FrameLoop.Run(0.5f);
			// Tapping starts the purchase, but nothing is counted before the payment arrives.
			Assert.Equal(0, EconomyController.instance.economyItemPurchaseCount("coins_small"));

			UnityEngine.Purchasing.UnityPurchasing.TestCompletePurchase("coins_small");
			FrameLoop.Run(1f);
			Assert.Equal(1, EconomyController.instance.economyItemPurchaseCount("coins_small"));
			Assert.False(MenuController.panelIsShowing("PleaseWait"));
			Assert.False(MenuController.panelIsShowing("PurchaseError"));
			Assert.Equal(0, FrameLoop.exceptionCount);
		}
		finally
		{
			UnityEngine.Purchasing.UnityPurchasing.TestCloseStore();
			Application.platform = RuntimePlatform.LinuxPlayer;
		}
	}
}
