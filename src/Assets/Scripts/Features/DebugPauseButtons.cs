/*
 * Exposes two public parameterless methods for UI buttons to invoke.
 */
using UnityEngine;

public class DebugPauseButtons : MonoBehaviour
{
    public void WinLevelButtonWasPressed() {
    }

    public void AdvanceTurnButtonWasPressed() {
    }
}
