/*
 * Component that holds two SVG assets: a theme's main art and its backdrop cutout frame.
 */
using UnityEngine;
using SVGImporter;

public sealed class PlayfieldTheme : MonoBehaviour
{
    public SVGAsset svgAsset;
    
    public SVGAsset backdropCutoutFrame;
}
