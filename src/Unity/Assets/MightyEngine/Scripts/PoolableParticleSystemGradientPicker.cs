/*
 * Particle effect that, before each start, sets every listed system's start colour to a randomly
 * chosen gradient from startGradient, with gradientMode choosing how the MinMaxGradient uses it.
 */
using System;
using UnityEngine;

public sealed class PoolableParticleSystemGradientPicker : PoolableParticleSystem
{
    public Gradient[] startGradient;
    public ParticleSystem[] systemToCustomize;
    public ParticleSystemGradientMode gradientMode;

    public override void startSystem(bool autoReturnToPool)
    {
        setGradients();
        base.startSystem(autoReturnToPool);
    }

    void setGradients()
    {
        // With either array empty it logs and leaves colours unchanged, but the base still plays
        // the effect.
        if (systemToCustomize.Length <= 0 || startGradient.Length <= 0)
        {
            MDebug.LogError("PoolableParticleSystemColourPicker does not have a system to customize or gradients to pick from!");
            return;
        }

        for (int i = 0; i < systemToCustomize.Length; i++)
        {
            var rs = systemToCustomize[i].main;
            Gradient theGradient = startGradient[UnityEngine.Random.Range(0, startGradient.Length)];
            // Gradient is a reference type, so this sets Fixed on the instance stored in
            // startGradient itself.
            theGradient.mode = GradientMode.Fixed;
            rs.startColor = new ParticleSystem.MinMaxGradient(theGradient) { mode = this.gradientMode };
        }
    }

}
