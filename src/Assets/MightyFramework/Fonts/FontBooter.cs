/*
 * Pre-renders the listed glyphs into each font's texture, so text in those sizes does not need
 * rasterizing on first use. It runs at boot and again one frame after the app returns from a
 * pause.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class FontBooter : BootableMonoBehaviour, IPauseable
{
	public List<CacheFont> FontsToCache;

	[System.Serializable]
	public sealed class CacheFont
	{
		public Font TheFont;
		public bool AlsoCacheBoldStyle;
		public string FontGlyphsToCache = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
		public int MinSizeToCache = 100;
		public int MaxSizeToCache = 100;
	}

	public override void bootstrap( System.Action completion)
	{
		CacheFonts();
		ApplicationPauseController.registerForPauses( this );
		completion();
	}

	public void prepareForPause()
	{
	}

	public void appDidReturnFromPause()
	{
		// Deferred one frame after the app resumes rather than run at once.
		AnimationHelper.playOnNextFrame( this, ()=>
		{
			CacheFonts();
		});
	}

	private void CacheFonts()
	{
		if (FontsToCache == null)
		{
			return;
		}
		for (int i = 0; i < FontsToCache.Count; ++i)
		{
			// Sanity check
			if( FontsToCache[ i ] == null || FontsToCache[ i ].TheFont == null )
			{
				continue;
			}
			
			// Counts down from max to min inclusive; the default 100/100 requests one size, and a
			// min above max requests none. Bold is requested in addition to normal for each size.
			for (int n = FontsToCache[i].MaxSizeToCache; n >= FontsToCache[i].MinSizeToCache; --n)
			{
				FontsToCache[i].TheFont.RequestCharactersInTexture(FontsToCache[i].FontGlyphsToCache, n, FontStyle.Normal);
				if (FontsToCache[i].AlsoCacheBoldStyle)
					FontsToCache[i].TheFont.RequestCharactersInTexture(FontsToCache[i].FontGlyphsToCache, n, FontStyle.Bold);
			}
		}
	}
}
