/*
 * Shows the star graphic for a remaining life count: above 2 is healthy, 2 is dying and 1 is the
 * last chance. The glint shows whenever more than one life remains.
 */
using UnityEngine;

public sealed class StarBlock : MonoBehaviour
{
    public GameObject goodStar;
    public GameObject dyingStar;
    public GameObject lastChanceStar;
    public Pulsate pulsate;
    public GameObject glint;
    
    public void setStarLife(int life)
    {
        // The speed doubles on every call unless life is above 2, which resets it to 0.5. Example:
        // starting from 0.5, two calls with life 2 give 1 and then 2.
        pulsate.speed *= 2;

        // At a life of 0 or below, all four objects end up hidden.
        goodStar.SetActive(life > 2);
        if (life > 2)
        {
            pulsate.speed = 0.5f;
        }
        dyingStar.SetActive(life == 2);
        glint.SetActive(life > 1);
        lastChanceStar.SetActive(life == 1);
    }
}
