/*
 * Serializable pair of ints that prints as "(3, -1)"; zero returns a fresh (0, 0) each time.
 */
using System;

[Serializable]
public struct Vector2i
{
    public int x;
    public int y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public static Vector2i zero
    {
        get { return new Vector2i(0, 0); }
    }

    public override string ToString()
    {
        return "(" + x + ", " + y + ")";
    }
}
