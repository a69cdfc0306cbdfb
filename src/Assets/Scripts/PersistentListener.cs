/*
 * Keeps one AudioListener alive across scene loads: each instance disables its listener, destroys
 * its own GameObject if another PersistentListener exists, and otherwise re-enables it and
 * survives later loads.
 */
using UnityEngine;

public sealed class PersistentListener : MonoBehaviour
{
    public AudioListener listener;

    void Awake()
    {
        listener.enabled = false;

        PersistentListener[] listenTest = FindObjectsOfType<PersistentListener>();
        if (listenTest.Length > 1)
        {
            DestroyImmediate(this.gameObject);
            return;
        }

        listener.enabled = true;

        DontDestroyOnLoad(this.gameObject);
    }
}
