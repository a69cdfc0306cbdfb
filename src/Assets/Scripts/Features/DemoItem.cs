/*
 * Destroys its own GameObject immediately in Awake, OnEnable or Start, whichever runs first.
 */
using UnityEngine;

public class DemoItem : MonoBehaviour
{
    void Awake()
    {
        DestroyImmediate(this.gameObject);
    }

    void Start()
    {
        DestroyImmediate(this.gameObject);
    }

    void OnEnable()
    {
        DestroyImmediate(this.gameObject);
    }
}
