/*
 * Particle effect that, before each start, gives every listed system's start colour an
 * independently chosen random entry from startColour.
 */
using System;
using UnityEngine;

public sealed class PoolableParticleSystemColourPicker : PoolableParticleSystem 
{
    public Color[] startColour;
    public ParticleSystem[] systemToCustomize;

    public override void startSystem(bool autoReturnToPool)
    {
        setColours();
        base.startSystem(autoReturnToPool);
    }

    private void setColours()
    {
        // With either array empty it logs and leaves colours unchanged, but startSystem still
        // plays the effect.
        if (systemToCustomize.Length <= 0 || startColour.Length <= 0)
        {
            MDebug.LogError("PoolableParticleSystemColourPicker does not have a system to customize or colours to pick from!");
            return;
        }

        for (int i = 0; i < systemToCustomize.Length; i++)
        {
            var rs = systemToCustomize[i].main;
            // The int overload of Random.Range excludes the upper bound, so indexes run from 0 to
            // Length - 1.
            rs.startColor = startColour[UnityEngine.Random.Range(0, startColour.Length)];
        }
    }
}
