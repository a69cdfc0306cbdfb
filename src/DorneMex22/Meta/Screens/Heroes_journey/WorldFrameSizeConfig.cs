/*
 * Serializable pairing of a level count with a frame height.
 */
using System;

[Serializable]
public sealed class WorldFrameSizeConfig
{
    public int levelCount;
    public float frameHeight;
}
