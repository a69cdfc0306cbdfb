/*
 * Singleton that loads the playfield tilesets and themes from two prefab lists and keeps the
 * current one of each, falling back to the first loaded entry. Loading is lazy: public lookups
 * call bootstrap while hasBootstrapped is false, and bootstrap starts two asynchronous loads whose
 * callbacks fill the lists. Until those callbacks run, lookups see empty lists and can return
 * null. Block-type lookups try the current tileset, then the first tileset, then every tileset in
 * list order.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class TilesetController : SingletonMono<TilesetController>
{
	private bool isBootstrapping;

	private bool hasBootstrapped;

	[AssetProxyList(typeof(AssetProxyListPrefabs))]
	public AssetProxy tilesetHolder;

	[AssetProxyList(typeof(AssetProxyListPrefabs))]
	public AssetProxy themeHolder;

	private List<PlayfieldTileset> tilesets = new List<PlayfieldTileset>();

	private List<PlayfieldTheme> themes = new List<PlayfieldTheme>();

	private PlayfieldTileset currentTileset;

	private PlayfieldTheme currentTheme;

	public PlayfieldTileset editorTestTileset;

	private void bootstrap()
	{
		// isBootstrapping stops a second call from starting duplicate loads while one is pending.
		// Each callback checks the other's list, so hasBootstrapped is set by whichever finishes
		// second.
		if (!isBootstrapping && !hasBootstrapped)
		{
			isBootstrapping = true;
			tilesetHolder.LoadAssetAsync<AssetProxyListPrefabs>(use_cache: true, delegate(AssetProxyListPrefabs asset)
			{
				for (int i = 0; i < asset.Items.Count; i++)
				{
					// Prefabs without a PlayfieldTileset are skipped; each kept tileset is
					// bootstrapped before being added.
					PlayfieldTileset component = asset.Items[i].GetComponent<PlayfieldTileset>();
					if (component != null)
					{
						component.bootstrap();
						tilesets.Add(component);
					}
				}
				if (themes.Count > 0)
				{
					hasBootstrapped = true;
				}
			});
			themeHolder.LoadAssetAsync<AssetProxyListPrefabs>(use_cache: true, delegate(AssetProxyListPrefabs asset)
			{
				for (int i = 0; i < asset.Items.Count; i++)
				{
					PlayfieldTheme component = asset.Items[i].GetComponent<PlayfieldTheme>();
					if (component != null)
					{
						themes.Add(component);
					}
				}
				if (tilesets.Count > 0)
				{
					hasBootstrapped = true;
					isBootstrapping = false;
				}
			});
		}
	}

	public static TilesetMeta tileForType(BlockType theType)
	{
		return SingletonMono<TilesetController>.instance.tilesetForBlocktype(theType);
	}

	public static PlayfieldTheme theme()
	{
		if (!SingletonMono<TilesetController>.instance.hasBootstrapped)
		{
			SingletonMono<TilesetController>.instance.bootstrap();
		}
		if (SingletonMono<TilesetController>.instance.currentTheme == null)
		{
			// Falls back to the first loaded theme, or null if none has loaded.
			return SingletonMono<TilesetController>.instance.defaultTheme();
		}
		return SingletonMono<TilesetController>.instance.currentTheme;
	}

	public static void setTheme(LevelMeta theLevel)
	{
		setTheme(theLevel.world.theme);
	}

	public static void setTheme(string themeKey)
	{
		if (!SingletonMono<TilesetController>.instance.hasBootstrapped)
		{
			SingletonMono<TilesetController>.instance.bootstrap();
		}
		// Themes are matched case-insensitively by object name; an unknown key falls back to the
		// first theme. The notification is posted even when the theme is unchanged or null.
		PlayfieldTheme playfieldTheme = SingletonMono<TilesetController>.instance.themeWithKey(themeKey);
		if (playfieldTheme == null)
		{
			playfieldTheme = SingletonMono<TilesetController>.instance.defaultTheme();
		}
		SingletonMono<TilesetController>.instance.currentTheme = playfieldTheme;
		NotificationServer.instance.postNotification("ThemeDidChange");
	}

	public static void setTileset(string tilesetString)
	{
		// TilesetType.defaultTiles is passed as the fallback type for the parse.
		TilesetType theType = PlayfieldTileset.fastParseTilesetType(tilesetString, TilesetType.defaultTiles);
		setTileset(theType);
	}

	public static void setTileset(LevelMeta theLevel)
	{
		TilesetType theType = PlayfieldTileset.fastParseTilesetType(theLevel.world.tileset, TilesetType.defaultTiles);
		setTileset(theType);
	}

	public static void setTileset(TilesetType tileType)
	{
		if (!SingletonMono<TilesetController>.instance.hasBootstrapped)
		{
			SingletonMono<TilesetController>.instance.bootstrap();
		}
		// Takes the first tileset whose tileType matches; with none, the first loaded tileset,
		// which may be null.
		PlayfieldTileset playfieldTileset = SingletonMono<TilesetController>.instance.tilesetWithType(tileType);
		if (playfieldTileset == null)
		{
			playfieldTileset = SingletonMono<TilesetController>.instance.defaultTiles();
		}
		SingletonMono<TilesetController>.instance.currentTileset = playfieldTileset;
	}

	private PlayfieldTileset defaultTiles()
	{
		if (tilesets.Count > 0)
		{
			return tilesets[0];
		}
		return null;
	}

	private PlayfieldTileset tilesetWithType(TilesetType theType)
	{
		for (int i = 0; i < tilesets.Count; i++)
		{
			if (tilesets[i].tileType == theType)
			{
				return tilesets[i];
			}
		}
		return null;
	}

	private PlayfieldTheme defaultTheme()
	{
		if (themes.Count > 0)
		{
			return themes[0];
		}
		return null;
	}

	private PlayfieldTheme themeWithKey(string key)
	{
		// key must not be null since ToLower is called on it; "Ice" would match a theme object
		// named "ice".
		string b = key.ToLower();
		for (int i = 0; i < themes.Count; i++)
		{
			if (themes[i].name.ToLower() == b)
			{
				return themes[i];
			}
		}
		return null;
	}

	public TilesetMeta tilesetForBlocktype(BlockType theType)
	{
		if (!hasBootstrapped)
		{
			bootstrap();
		}
		if (currentTileset == null)
		{
			return defaultTilesetForBlocktype(theType);
		}
		// The current tileset may lack this block type, so the default search is the fallback.
		TilesetMeta tilesetMeta = currentTileset.tilesetForBlocktype(theType);
		if (tilesetMeta != null)
		{
			return tilesetMeta;
		}
		return defaultTilesetForBlocktype(theType);
	}

	public TilesetMeta defaultTilesetForBlocktype(BlockType theType)
	{
		if (!hasBootstrapped)
		{
			bootstrap();
		}
		PlayfieldTileset playfieldTileset = defaultTiles();
		// The first tileset is tried, then every tileset in order (including the first again);
		// null if none has the block type.
		TilesetMeta tilesetMeta = playfieldTileset?.tilesetForBlocktype(theType);
		if (tilesetMeta != null)
		{
			return tilesetMeta;
		}
		for (int i = 0; i < tilesets.Count; i++)
		{
			PlayfieldTileset playfieldTileset2 = tilesets[i];
			tilesetMeta = playfieldTileset2?.tilesetForBlocktype(theType);
			if (tilesetMeta != null)
			{
				return tilesetMeta;
			}
		}
		return null;
	}
}
