/*
 * Particle effect whose start colours come from the destroyed block. setSource reads
 * BlockController.blockColors from the source, builds a fixed-mode gradient from them and assigns
 * it to the main and optional debris systems, then positions the effect as the base class does.
 * Near-white colours, colours in cullColor's brightness bucket, and repeats of the colour just
 * added are left out.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class PoolableParticleSystemDestroyedBlock : PoolableParticleSystem
{
    public ParticleSystem theDebrisSystem;
    /// <summary>
    /// Unity gradients hold at most eight colour keys, so the loop stops there.
    /// </summary>
    const int maxColorsAllowedInGradient = 8;
    private List<GradientColorKey> colorKeys = new List<GradientColorKey>(maxColorsAllowedInGradient);
    private List<GradientAlphaKey> alphaKeys = new List<GradientAlphaKey>(maxColorsAllowedInGradient);
    public Color cullColor;
    public float cullColorFloat;

    public override void setSource(Transform source, float rotation = 0, float zOffset = -5f)
    {
        updateSystemColors(source);

        base.setSource(source, rotation, zOffset);
    }

    private void updateSystemColors(Transform source)
    {
        Gradient theGradient = new Gradient();
        theGradient.mode = GradientMode.Fixed;

        // The source must carry a BlockController.
        Color[] colors = source.gameObject.GetComponent<BlockController>().blockColors;

        float currKey = 0f;

        colorKeys.Clear();
        alphaKeys.Clear();

        // Starts as transparent black, so a first block colour of exactly (0,0,0,0) is skipped as
        // a repeat.
        Color lastColor = new Color();
        // Recomputed on every call so a changed cullColor takes effect.
        cullColorFloat = colorCheck(cullColor);

        int totalColors = colors.Length;

        for (int i = 0; i < totalColors; i++)
        {
            if (!cullOutlineColours(colors[i]))
            {
                continue;
            }

            // Compares only with the last kept colour, so repeats that are not next to each other
            // still appear.
            if (colors[i] == lastColor)
            {
                continue;
            }

            // Key times advance by 1 / the full array length, counting skipped colours: four
            // colours all kept land at 0.25, 0.5, 0.75 and 1, while two kept out of four sit at
            // 0.25 and 0.5.
            currKey += (1f / (float)totalColors);

            colorKeys.Add(new GradientColorKey(colors[i], currKey));

            alphaKeys.Add(new GradientAlphaKey(1f, currKey));

            lastColor = colors[i];

            if (colorKeys.Count >= maxColorsAllowedInGradient)
            {
                break;
            }
        }

        // Fixed mode gives each particle one of the discrete key colours rather than a blend.
        theGradient.SetKeys(colorKeys.ToArray(), alphaKeys.ToArray());
        ParticleSystem.MainModule psChildSettings = theSystem.main;
        psChildSettings.startColor = new ParticleSystem.MinMaxGradient(theGradient);

        if (theDebrisSystem == null)
        {
            return;
        }
        ParticleSystem.MainModule debrisPs = theDebrisSystem.main;
        debrisPs.startColor = new ParticleSystem.MinMaxGradient(theGradient);

    }

    bool cullOutlineColours(Color colorToCheck)
    {
        float avg = (colorToCheck.r + colorToCheck.g + colorToCheck.b) / 3f;
        // Keeps a colour only if its brightness bucket differs from cullColor's and its channel
        // average is below 0.975.
        if ((colorCheck(colorToCheck) != cullColorFloat) && avg < 0.975f)
        {
            return true;
        }
        return false;
    }

    float colorCheck(Color colorToCheck)
    {
        // Mid grey (0.5, 0.5, 0.5) gives 1.5 * 0.3333 = 0.49995, which becomes 499 after
        // multiplying by 1000 and flooring; colours of nearly equal brightness share a bucket even
        // when their hues differ.
        float avg = (colorToCheck.r + colorToCheck.b + colorToCheck.g) * 0.3333f;

        return (Mathf.Floor(avg * 1000));
    }
}
