/*
 * Serialized offset, size and width settings; the class has no behaviour.
 */
using UnityEngine;

public class GizmoRef : MonoBehaviour {
	public Vector3 offset = Vector3.zero;
	public float size = 100;
	public float width = 1;
}
