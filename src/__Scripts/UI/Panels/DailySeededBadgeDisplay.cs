/*
 * Shows a daily seeded tier badge. The tier picks the SVG and turns on effects that build up by
 * level: tier 2 gets glow and sheen, tier 3 adds glint, and tier 4 or above adds glow vectors.
 */
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

public sealed class DailySeededBadgeDisplay : MonoBehaviour
{
    public SVGImage image;
    public SVGAsset[] imageTierSVGS;
    public GameObject glow;
    public GameObject glowVectors;
    public GameObject glint;
    public Material sheen;

    public void setBadgeDisplay(int tier)
    {
        // Resetting first clears effects left over from a higher tier shown earlier.
        reset();
        image.vectorGraphics = imageTierSVGS.Length > 0 ? imageTierSVGS[tier] : null;
        
        if (tier > 3)
        {
            glowVectors.SetActive(true);
        }
        
        if (tier > 2)
        {
            glint.SetActive(true);
        }
        
        if (tier > 1)
        {
            image.material = sheen;
        }

        if (tier > 0)
        {
            glow.SetActive(true);
        }
    }

    void reset()
    {
        glow.SetActive(false);
        glowVectors.SetActive(false);
        glint.SetActive(false);
        image.material = null;
    }
}
