// Stand-in for UnityEngine.Transform and RectTransform (Unity is not on this machine): the hierarchy and its position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        Vector3 position0;
        Quaternion rotation0 = Quaternion.identity;
        Vector3 scale0 = Vector3.one;

        internal Transform()
        {
        }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get { return parentTransform == null ? this : parentTransform.root; }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count)
            {
                throw new UnityException("Transform child out of bounds");
            }
            return children[index];
        }

        public IEnumerator GetEnumerator()
        {
            // Iteration runs over a copy of the child list here, so adding or removing children in
            // the loop changes nothing in it. Unity's enumerator reads the live children by index.
            return children.ToList().GetEnumerator();
        }

        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        public Transform FindChild(string n)
        {
            return Find(n);
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parentTransform)
            {
                if (t == p)
                {
                    return true;
                }
            }
            return false;
        }

        public int GetSiblingIndex()
        {
            // A root gives 0 here, and SetSiblingIndex does nothing on it. In Unity, roots have an
            // order among the scene's root objects that these calls read and change.
            return parentTransform == null ? 0 : parentTransform.children.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null)
            {
                return;
            }
            parentTransform.children.Remove(this);
            parentTransform.children.Insert(Mathf.Clamp(index, 0, parentTransform.children.Count), this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public void DetachChildren()
        {
            foreach (Transform c in children.ToArray())
            {
                c.SetParent(null);
            }
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentTransform)
            {
                return;
            }
            if (p != null && p.IsChildOf(this))
            {
                return;
            }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            gameObject.changeActivation(() =>
            {
                if (parentTransform != null)
                {
                    parentTransform.children.Remove(this);
                }
                attachSilently(p);
                if (worldPositionStays)
                {
                    position = worldPos;
                    rotation = worldRot;
                    Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                    localScale = new Vector3(div(worldScale.x, ps.x), div(worldScale.y, ps.y), div(worldScale.z, ps.z));
                }
            });
        }

        static float div(float a, float b)
        {
            return b == 0f ? a : a / b;
        }

        internal void attachSilently(Transform p)
        {
            parentTransform = p;
            if (p != null)
            {
                p.children.Add(this);
            }
        }

        internal void copyLocalTo(Transform t)
        {
            t.position0 = position0;
            t.rotation0 = rotation0;
            t.scale0 = scale0;
            if (this is RectTransform a && t is RectTransform b)
            {
                a.copyRectTo(b);
            }
        }

        internal void replaceWith(Transform t)
        {
            copyLocalTo(t);
            t.parentTransform = parentTransform;
            if (parentTransform != null)
            {
                parentTransform.children[parentTransform.children.IndexOf(this)] = t;
            }
            foreach (Transform c in children)
            {
                c.parentTransform = t;
                t.children.Add(c);
            }
            children.Clear();
            destroyed = true;
        }

        public Vector3 localPosition
        {
            get { return position0; }
            set { position0 = value; }
        }

        public Quaternion localRotation
        {
            get { return rotation0; }
            set { rotation0 = value; }
        }

        public Vector3 localScale
        {
            get { return scale0; }
            set { scale0 = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return rotation0.eulerAngles; }
            set { rotation0 = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get
            {
                if (parentTransform == null)
                {
                    return scale0;
                }
                return Vector3.Scale(parentTransform.lossyScale, scale0);
            }
        }

        public Vector3 position
        {
            get { return parentTransform == null ? position0 : parentTransform.TransformPoint(position0); }
            set { position0 = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? rotation0 : parentTransform.rotation * rotation0; }
            set { rotation0 = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            // A point is scaled by the product of all scales along the chain and then turned by
            // the world rotation. This matches Unity's matrix chain only when no rotated parent
            // has a non-uniform scale. Otherwise Unity's result includes a skew that this stub
            // leaves out, and position, InverseTransformPoint and GetWorldCorners differ the same
            // way.
            return position + rotation * Vector3.Scale(lossyScale, p);
        }

        public Vector3 TransformPoint(float x, float y, float z)
        {
            return TransformPoint(new Vector3(x, y, z));
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale;
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(div(local.x, s.x), div(local.y, s.y), div(local.z, s.z));
        }

        public Vector3 TransformDirection(Vector3 d)
        {
            return rotation * d;
        }

        public Vector3 InverseTransformDirection(Vector3 d)
        {
            return Quaternion.Inverse(rotation) * d;
        }

        public Vector3 TransformVector(Vector3 v)
        {
            return rotation * Vector3.Scale(lossyScale, v);
        }

        public void Translate(Vector3 translation)
        {
            Translate(translation, Space.Self);
        }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }

        public void Translate(float x, float y, float z)
        {
            Translate(new Vector3(x, y, z));
        }

        public void Translate(float x, float y, float z, Space relativeTo)
        {
            Translate(new Vector3(x, y, z), relativeTo);
        }

        public void Rotate(Vector3 eulers)
        {
            Rotate(eulers, Space.Self);
        }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                localRotation = localRotation * q;
            }
            else
            {
                rotation = q * rotation;
            }
        }

        public void Rotate(float x, float y, float z)
        {
            Rotate(new Vector3(x, y, z));
        }

        public void Rotate(float x, float y, float z, Space relativeTo)
        {
            Rotate(new Vector3(x, y, z), relativeTo);
        }

        public void Rotate(Vector3 axis, float angle)
        {
            Rotate(axis, angle, Space.Self);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self)
            {
                localRotation = localRotation * q;
            }
            else
            {
                rotation = q * rotation;
            }
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target)
        {
            LookAt(target.position);
        }

        public void LookAt(Vector3 worldPosition)
        {
            LookAt(worldPosition, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 0f)
            {
                rotation = Quaternion.LookRotation(d, worldUp);
            }
        }

        public void SetPositionAndRotation(Vector3 p, Quaternion r)
        {
            position = p;
            rotation = r;
        }
    }

    public sealed partial class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }

        Vector2 anchorMin0 = new Vector2(0.5f, 0.5f);
        Vector2 anchorMax0 = new Vector2(0.5f, 0.5f);
        Vector2 pivot0 = new Vector2(0.5f, 0.5f);
        Vector2 sizeDelta0 = new Vector2(100f, 100f);

        internal void copyRectTo(RectTransform r)
        {
            r.anchorMin0 = anchorMin0;
            r.anchorMax0 = anchorMax0;
            r.pivot0 = pivot0;
            r.sizeDelta0 = sizeDelta0;
        }

        public Vector2 anchorMin { get { return anchorMin0; } set { anchorMin0 = value; } }
        public Vector2 anchorMax { get { return anchorMax0; } set { anchorMax0 = value; } }
        public Vector2 pivot { get { return pivot0; } set { pivot0 = value; } }
        public Vector2 sizeDelta { get { return sizeDelta0; } set { sizeDelta0 = value; } }

        public Vector2 anchoredPosition
        {
            // This is simply localPosition's x and y, and anchors play no part. In Unity,
            // localPosition also adds the anchor reference point inside the parent's rect. Two
            // values that are equal here differ in Unity when the anchors sit away from the
            // parent's pivot, and changing anchors does not move the object here.
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector3 anchoredPosition3D
        {
            get { return localPosition; }
            set { localPosition = value; }
        }

        Vector2 parentSize
        {
            get { return parent is RectTransform p ? p.rect.size : Vector2.zero; }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta0, pivot0); }
            set
            {
                Vector2 max = offsetMax;
                sizeDelta0 = max - value;
                anchoredPosition = value + Vector2.Scale(sizeDelta0, pivot0);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta0, Vector2.one - pivot0); }
            set
            {
                Vector2 min = offsetMin;
                sizeDelta0 = value - min;
                anchoredPosition = min + Vector2.Scale(sizeDelta0, pivot0);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta0 + Vector2.Scale(anchorMax0 - anchorMin0, parentSize);
                return new Rect(-pivot0.x * size.x, -pivot0.y * size.y, size.x, size.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 anchorSpan = Vector2.Scale(anchorMax0 - anchorMin0, parentSize);
            Vector2 s = sizeDelta0;
            s[(int)axis] = size - anchorSpan[(int)axis];
            sizeDelta0 = s;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            Vector2 min = anchorMin0, max = anchorMax0, s = sizeDelta0, p = anchoredPosition;
            min[axis] = end ? 1f : 0f;
            max[axis] = min[axis];
            s[axis] = size;
            p[axis] = end ? -inset - size * (1f - pivot0[axis]) : inset + size * pivot0[axis];
            anchorMin0 = min;
            anchorMax0 = max;
            sizeDelta0 = s;
            anchoredPosition = p;
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void ForceUpdateRectTransforms()
        {
        }
    }

    public enum Space
    {
        World,
        Self
    }
}
