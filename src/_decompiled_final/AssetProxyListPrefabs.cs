/*
 * Concrete list component for prefab GameObjects, closing the generic base.
 */
using UnityEngine;

public sealed class AssetProxyListPrefabs : AssetProxyList<GameObject>
{
}
