/*
 * Serializable reference to an asset by its Resources path, loaded on demand with Resources.Load
 * and optionally cached. The cache is not serialized. A cached asset of the wrong type is ignored,
 * reloaded and overwritten.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class AssetProxy
{
    public string assetPath;

    [NonSerialized]
    private UnityEngine.Object cachedAsset;

    public string GetName()
    {
        if (string.IsNullOrEmpty(assetPath))
        {
            return string.Empty;
        }

        int lastSlash = assetPath.LastIndexOf('/');
        // For example, "Sprites/Ui/Star" gives "Star", and a path without a slash is returned
        // whole.
        return lastSlash < 0 ? assetPath : assetPath.Substring(lastSlash + 1);
    }

    public T LoadAsset<T>(bool use_cache = false) where T : UnityEngine.Object
    {
        if (use_cache && cachedAsset != null)
        {
            T cached = cachedAsset as T;
            if (cached != null)
            {
                return cached;
            }
        }

        if (string.IsNullOrEmpty(assetPath))
        {
            MDebug.LogError(string.Format("[AssetProxy] No asset path set to load a {0} from", typeof(T).Name));
            return null;
        }

        T asset = Resources.Load<T>(assetPath);
        if (asset == null)
        {
            MDebug.LogError(string.Format("[AssetProxy] Failed to load {0} at '{1}'", typeof(T).Name, assetPath));
            return null;
        }

        if (use_cache)
        {
            cachedAsset = asset;
        }

        return asset;
    }

    public void LoadAssetAsync<T>(bool use_cache, Action<T> callback) where T : UnityEngine.Object
    {
        // Loading runs synchronously here, and the callback fires before this method returns; it
        // receives null when loading failed.
        T asset = LoadAsset<T>(use_cache);
        if (callback != null)
        {
            callback(asset);
        }
    }
}
