/*
 * Field attribute that records the asset type a marked field expects.
 */
using System;

[AttributeUsage(AttributeTargets.Field)]
public sealed class AssetProxyAttribute : Attribute
{
    public Type assetType { get; private set; }

    public AssetProxyAttribute(Type assetType)
    {
        this.assetType = assetType;
    }
}
