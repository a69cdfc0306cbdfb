/*
 * Drives a burst of pooled award coins. prepareCoinExplosion picks how many coins to show from the
 * award size, builds the pool once and then resets it. explodeCoins fans those coins out around a
 * circle, and lerpCoinsToDisplay flashes them toward the end point, attaching callbacks to the
 * first and last coin. Disabling the object resets every pooled coin.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public sealed class AwardCoinExplosion : MonoBehaviour
{
	private void OnDisable()
	{
		reset();
	}

	[Header("Audio")]
	public string coinExplosionSoundKey;

	private AwardCoin[] coinPool;
	public AwardCoin coin;
	public Transform coinLerpEndPoint;
	private int coinsToDisplay;
	public int smallCoinAmount = 15;
	public int mediumCoinAmount = 30;
	public int largeCoinAmount = 60;
	public int veryLargeCoinAmount = 100;

	public void prepareCoinExplosion(int coinAmount)
	{
		setCoinsToDisplay(coinAmount);
		setUpCoinExplosion();
		reset();
	}

	/// <summary>
	/// Tiers by award size: for example, 120 falls in [50, 300) and shows mediumCoinAmount coins,
	/// 30 by default.
	/// </summary>
	private void setCoinsToDisplay(int coinAmount)
	{
		if (coinAmount < 50)
		{
			coinsToDisplay = smallCoinAmount;
			return;
		}
		if (coinAmount < 300)
		{
			coinsToDisplay = mediumCoinAmount;
			return;
		}
		if (coinAmount < 500)
		{
			coinsToDisplay = largeCoinAmount;
			return;
		}
		coinsToDisplay = veryLargeCoinAmount;
	}

	private void setUpCoinExplosion()
	{
		if (coin != null && coinPool == null)
		{
			// The pool is sized to veryLargeCoinAmount, the largest tier, so any tier's count fits
			// while the tiers keep their order; it is built only once.
			coinPool = new AwardCoin[this.veryLargeCoinAmount];
			for (int i = 0; i < coinPool.Length; i++)
			{
				coinPool[i] = MonoBehaviour.Instantiate(coin, this.transform);
				coinPool[i].SetLerpMoveEndPoint(coinLerpEndPoint);
			}
		}
	}

	public void explodeCoins()
	{
		SoundController.playSoundEvent(this.coinExplosionSoundKey);
		this.reset();
		float startAngle = 0f;
		// Spreads the coins evenly: with 30 coins, each one starts 12 degrees past the previous
		// one.
		float arcAmount = 360f / coinsToDisplay;

		if (coinsToDisplay > 0)
		{
			for (int i = 0; i < coinsToDisplay; i++)
			{
				coinPool[i].gameObject.SetActive(true);
				coinPool[i].explodeCoinsAnimation(startAngle);
				startAngle += arcAmount;
			}
		}
	}

	public void lerpCoinsToDisplay(Action lerpCoinCount = null, Action completion = null)
	{
		for (int i = 0; i < coinsToDisplay; i++)
		{
			if (coinPool[i].IsAnimationPlaying())
			{
				continue;
			}
			bool flipAnimation = i % 2 == 0;
			bool isFirstCoin = i == 0;
			bool isLastCoin = i == coinsToDisplay - 1;

			if (isFirstCoin)
			{
				coinPool[i].flashCoinsAnimation(flipAnimation, lerpCoinCount);
			}
			else if (isLastCoin)
			{
				coinPool[i].flashCoinsAnimation(flipAnimation, null, completion);
				break;
			}
			else
			{
				coinPool[i].flashCoinsAnimation(flipAnimation);
			}
		}
	}

	private void reset()
	{
		if (coinPool != null)
		{
			for (int i = 0; i < coinPool.Length; i++)
			{
				coinPool[i].reset();
			}
		}
	}
}
