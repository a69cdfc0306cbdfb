/*
 * Provides singleton name lookup for SVG assets. bootstrap loads an asset list asynchronously and
 * maps each asset's name to the asset. svgWithName returns null for any name not in the map, which
 * includes every name until the load callback has run.
 */
using System;
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

public sealed class SvgLibrary : SingletonMono<SvgLibrary>
{
	[AssetProxyList(typeof(AssetProxyListSvgs))]
	public AssetProxy svgs;

	/// <summary>
	/// Case-insensitive, so "Icon" and "icon" find the same entry; a later asset with the same name
	/// replaces the earlier one.
	/// </summary>
	private Dictionary<string, SVGAsset> assetMap = new Dictionary<string, SVGAsset>(StringComparer.OrdinalIgnoreCase);

	public void bootstrap()
	{
		svgs.LoadAssetAsync(true, delegate(AssetProxyListSvgs asset)
		{
			int count = ((AssetProxyList<SVGAsset>) asset).Items.Count;
			for (int i = 0; i < count; i++)
			{
				// Null entries are logged with their index and skipped, so they never reach the
				// map.
				if (((AssetProxyList<SVGAsset>) asset).Items[i] == null)
				{
					MDebug.LogError((object)string.Format("[SvgLibrary] There is a missing asset at index: '{0}'", (object)i), (UnityEngine.Object)null);
				}
				else
				{
					assetMap[((AssetProxyList<SVGAsset>) asset).Items[i].name] = ((AssetProxyList<SVGAsset>) asset).Items[i];
				}
			}
		});
	}

	public static SVGAsset svgWithName(string svgName)
	{
		SVGAsset value;
		if (SingletonMono<SvgLibrary>.instance.assetMap.TryGetValue(svgName, out value))
		{
			return value;
		}
		return null;
	}
}
