/*
 * Empty abstract base class marked Serializable, with no members of its own.
 */
using System;

[Serializable]
public abstract class AssetProxyDataHolder
{
}
