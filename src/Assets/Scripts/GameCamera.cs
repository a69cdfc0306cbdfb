/*
 * Gives static access to the singleton's Camera, filling theCamera from the component on the same
 * object when it is unset, and converts world points to screen points through that camera.
 */
using UnityEngine;

public sealed class GameCamera : SingletonMono<GameCamera>
{
    public Camera theCamera;

    public static Camera camera()
    {
        if (SingletonMono<GameCamera>.instance.theCamera == null)
        {
            SingletonMono<GameCamera>.instance.theCamera = SingletonMono<GameCamera>.instance.GetComponent<Camera>();
        }

        return SingletonMono<GameCamera>.instance.theCamera;
    }

    public static Vector3 worldToScreenPoint(Vector3 worldPoint)
    {
        return camera().WorldToScreenPoint(worldPoint);
    }
}
