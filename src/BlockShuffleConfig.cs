/*
 * Serializable shuffle settings: the time each shuffle takes (0.5 by default) and a list of x/y
 * curve pairs. The list starts with one pair of straight lines from (0,0) to (1,1).
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public sealed class BlockShuffleConfig
{
    [Serializable]
    public sealed class ShuffleCurves
    {
        public AnimationCurve xCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        public AnimationCurve yCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    }

    public float timeForEachShuffle = 0.5f;
    public List<ShuffleCurves> listOfCurves = new List<ShuffleCurves> { new ShuffleCurves() };
}
