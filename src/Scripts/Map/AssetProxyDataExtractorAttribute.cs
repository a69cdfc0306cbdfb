/*
 * Attribute for fields that stores a proxy field name, an asset type and a field name on that
 * asset, each readable through a get-only property.
 */
using System;

[AttributeUsage(AttributeTargets.Field)]
public sealed class AssetProxyDataExtractorAttribute : Attribute
{
    public string proxyFieldName { get; private set; }

    public Type assetType { get; private set; }

    public string assetFieldName { get; private set; }

    public AssetProxyDataExtractorAttribute(string proxyFieldName, Type assetType, string assetFieldName)
    {
        this.proxyFieldName = proxyFieldName;
        this.assetType = assetType;
        this.assetFieldName = assetFieldName;
    }
}
