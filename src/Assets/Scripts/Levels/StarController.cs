/*
 * Shows a star as on or off by activating one of two objects and hiding the other, skipping either
 * one that is unassigned.
 */
using UnityEngine;

public sealed class StarController : MonoBehaviour
{
    public GameObject starOn;

    public GameObject starOff;

    public void show(bool isOn)
    {
        if (starOn != null)
        {
            starOn.SetActive(isOn);
        }

        if (starOff != null)
        {
            starOff.SetActive(!isOn);
        }
    }
}
