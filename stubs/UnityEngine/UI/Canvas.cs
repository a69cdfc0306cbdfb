// Stand-in for UnityEngine's canvas helpers (CanvasGroup, CanvasRenderer, RectTransformUtility) (Unity is not on this machine): plain, nothing is drawn; groups keep what is set, and screen points map to rectangles for real (an overlay canvas when no camera is given, an orthographic camera otherwise).
namespace UnityEngine
{
    public sealed partial class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
    }

    public sealed partial class CanvasRenderer : Component
    {
    }

    public static partial class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 origin, direction;
            if (cam == null)
            {
                origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
                direction = Vector3.forward;
            }
            else
            {
                origin = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
                // With a camera, each screen point is cast along the camera's forward axis, as for
                // an orthographic camera. Unity casts a perspective camera's ray through the pixel
                // itself, so results differ for a perspective camera.
                direction = cam.transform.forward;
            }
            Vector3 normal = rect.rotation * Vector3.back;
            float facing = Vector3.Dot(direction, normal);
            if (Mathf.Abs(facing) < 1E-06f)
            {
                return false;
            }
            float distance = Vector3.Dot(rect.position - origin, normal) / facing;
            Vector3 local = rect.InverseTransformPoint(origin + direction * distance);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            Vector2 local;
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, null, out local) && rect.rect.Contains(local);
        }
    }
}
