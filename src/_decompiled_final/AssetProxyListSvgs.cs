/*
 * Concrete list component whose items are SVGAsset assets.
 */
using SVGImporter;

public sealed class AssetProxyListSvgs : AssetProxyList<SVGAsset>
{
}
