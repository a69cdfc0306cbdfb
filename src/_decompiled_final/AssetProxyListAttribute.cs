/*
 * Field attribute that records which list type a marked field refers to.
 */
using System;

[AttributeUsage(AttributeTargets.Field)]
public sealed class AssetProxyListAttribute : Attribute
{
    public Type listType { get; private set; }

    public AssetProxyListAttribute(Type listType)
    {
        this.listType = listType;
    }
}
