/*
 * Rotates its transform each frame at degreesPerSecond, by default on unscaled time, ignoring time
 * scale.
 */
using UnityEngine;

public sealed class SimpleRotator : MonoBehaviour
{
    public Vector3 degreesPerSecond = new Vector3(0f, 0f, -90f);
    public bool useUnscaledTime = true;

    private void Update()
    {
        float deltaTime = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        transform.Rotate(degreesPerSecond * deltaTime);
    }
}
