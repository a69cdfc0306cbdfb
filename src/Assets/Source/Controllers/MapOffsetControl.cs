/*
 * Each time the component is enabled, sets the parent rect's world Y to the iPad offset or to
 * zero, leaving X and Z unchanged.
 */
using UnityEngine;

public sealed class MapOffsetControl : MonoBehaviour {
    
    public RectTransform parentRectTransform;
    public float iPadOffsetAmount = 1.5f;

    void OnEnable() {
        Vector3 position = parentRectTransform.position;
        position.y = DeviceInfo.isIPad() ? iPadOffsetAmount : 0f;
        parentRectTransform.position = position;
    }
}
