/*
 * Component holding a serialized list of assets of one type.
 */
using System.Collections.Generic;
using UnityEngine;

public class AssetProxyList<T> : MonoBehaviour where T : Object
{
    public List<T> Items = new List<T>();
}
