/*
 * Shows a whole number from 1 to 999 using up to three SVG digit renderers, each of which draws
 * its glyph from digitAssets by digit value. setNumber clamps the input, hides the leading
 * positions, and hides all three renderers for zero or negative input. highlight scales and tints
 * the renderers with two chained tweens, and reset returns the scale and colour to their resting
 * state.
 */
using SVGImporter;
using UnityEngine;

public sealed class SVGDigitDisplay : MonoBehaviour
{
	public SVGRenderer svgHundreds;

	public SVGRenderer svgTens;

	public SVGRenderer svgOnes;

	/// <summary>
	/// Indexed by digit value, so the array needs ten entries ordered 0 to 9; setDigit only ever
	/// reads indexes 0 to 9.
	/// </summary>
	public SVGAsset[] digitAssets;

	public void reset()
	{
		base.transform.localScale = Vector2.one;
		setColor(Color.white);
	}

	public void setNumber(int theNumber)
	{
		int remaining = theNumber;
		if (theNumber > 999)
		{
			remaining = 999;
		}
		if (theNumber < 0)
		{
			remaining = 0;
		}
		// Zero or negative input hides every position, so the value zero is never drawn as "0".
		if (remaining == 0)
		{
			svgHundreds.gameObject.SetActive(false);
			svgTens.gameObject.SetActive(false);
			svgOnes.gameObject.SetActive(false);
			return;
		}
		// The branch tests the unclamped theNumber, while the division uses the clamped remaining;
		// for example, 1234 becomes 999, giving hundreds 9, remaining 99, tens 9 and ones 9.
		if (theNumber >= 100)
		{
			int digit = remaining / 100;
			remaining -= digit * 100;
			svgHundreds.gameObject.SetActive(true);
			setDigit(svgHundreds, digit);
		}
		else
		{
			svgHundreds.gameObject.SetActive(false);
		}
		// Inner zeros stay visible and only leading positions are hidden; for example, 105 gives
		// tens 0 because theNumber is at least 10, and ones 5.
		if (theNumber >= 10)
		{
			int tensDigit = remaining / 10;
			remaining -= tensDigit * 10;
			svgTens.gameObject.SetActive(true);
			setDigit(svgTens, tensDigit);
		}
		else
		{
			svgTens.gameObject.SetActive(false);
		}
		int onesDigit = remaining;
		svgOnes.gameObject.SetActive(true);
		setDigit(svgOnes, onesDigit);
	}

	/// <summary>
	/// Clamping keeps the digit a valid index into digitAssets.
	/// </summary>
	private void setDigit(SVGRenderer renderer, int digit)
	{
		if (digit < 0)
		{
			digit = 0;
		}
		if (digit > 9)
		{
			digit = 9;
		}
		renderer.vectorGraphics = digitAssets[digit];
	}

	/// <summary>
	/// The first tween lasts 20% of duration on the overshoot curve and uses LerpUnclamped, so the
	/// scale may pass 1.4. Its completion starts a second tween back to scale 1 and white over the
	/// full duration, so the whole effect lasts 1.2 times duration.
	/// </summary>
	public void highlight(float duration, Color highlightColor)
	{
		AnimationHelper.lerpMe(this, duration * 0.2f, SingletonMono<AnimationHelper>.instance.overshoot, delegate(float alpha)
		{
			base.transform.localScale = Vector2.LerpUnclamped(Vector2.one, Vector2.one * 1.4f, alpha);
			lerpColor(Color.white, highlightColor, alpha);
		}, delegate
		{
			AnimationHelper.lerpMe(this, duration, SingletonMono<AnimationHelper>.instance.easeOut, delegate(float alpha)
			{
				base.transform.localScale = Vector2.Lerp(Vector2.one * 1.4f, Vector2.one, alpha);
				lerpColor(highlightColor, Color.white, alpha);
			});
		});
	}

	/// <summary>
	/// Hidden renderers are tinted too, so a digit that is reactivated later already has the
	/// current colour.
	/// </summary>
	private void setColor(Color color)
	{
		svgHundreds.color = color;
		svgTens.color = color;
		svgOnes.color = color;
	}

	private void lerpColor(Color startColor, Color endColor, float alpha)
	{
		svgHundreds.color = Color.Lerp(startColor, endColor, alpha);
		svgTens.color = Color.Lerp(startColor, endColor, alpha);
		svgOnes.color = Color.Lerp(startColor, endColor, alpha);
	}
}
