// Part of the stand-in for Unity's 2D physics (Unity is not on this machine): a collider's shape in world space (circle, convex polygon, or a two-sided chain of segments) and its distance, circle-cast and box-overlap tests.
using System;

namespace UnityEngine
{
    enum ShapeKind2D
    {
        Circle,
        Polygon,
        Chain
    }

    struct Pose2D
    {
        public Vector2 origin;
        public Vector2 axisX;
        public Vector2 axisY;

        public static Pose2D of(Transform t)
        {
            Vector3 position, scale;
            Quaternion rotation;
            world(t, out position, out rotation, out scale);
            return new Pose2D
            {
                origin = position,
                axisX = rotation * new Vector3(scale.x, 0f, 0f),
                axisY = rotation * new Vector3(0f, scale.y, 0f)
            };
        }

        static void world(Transform t, out Vector3 position, out Quaternion rotation, out Vector3 scale)
        {
            Transform parent = t.parent;
            if (parent is null)
            {
                position = t.localPosition;
                rotation = t.localRotation;
                scale = t.localScale;
                return;
            }
            Vector3 parentPosition, parentScale;
            Quaternion parentRotation;
            world(parent, out parentPosition, out parentRotation, out parentScale);
            position = parentPosition + parentRotation * Vector3.Scale(parentScale, t.localPosition);
            rotation = parentRotation * t.localRotation;
            scale = Vector3.Scale(parentScale, t.localScale);
        }

        public Vector2 apply(Vector2 local)
        {
            return new Vector2(origin.x + axisX.x * local.x + axisY.x * local.y, origin.y + axisX.y * local.x + axisY.y * local.y);
        }

        public float radiusScale
        {
            get { return Math.Max(axisX.magnitude, axisY.magnitude); }
        }
    }

    sealed class Shape2D
    {
        const float tiny = 1e-6f;

        public ShapeKind2D kind;
        public Vector2 center;
        public float radius;
        public Vector2[] points = new Vector2[4];
        public Vector2[] normals = new Vector2[4];
        public int count;
        public Vector2 min;
        public Vector2 max;

        public void setCircle(Vector2 c, float r)
        {
            kind = ShapeKind2D.Circle;
            center = c;
            radius = r;
            count = 0;
            min = new Vector2(c.x - r, c.y - r);
            max = new Vector2(c.x + r, c.y + r);
        }

        public void setBox(Pose2D pose, Vector2 offset, Vector2 size)
        {
            Vector2 h = size * 0.5f;
            begin(ShapeKind2D.Polygon, 4);
            points[0] = pose.apply(new Vector2(offset.x - h.x, offset.y - h.y));
            points[1] = pose.apply(new Vector2(offset.x + h.x, offset.y - h.y));
            points[2] = pose.apply(new Vector2(offset.x + h.x, offset.y + h.y));
            points[3] = pose.apply(new Vector2(offset.x - h.x, offset.y + h.y));
            finish();
        }

        public bool setPoints(ShapeKind2D shapeKind, Pose2D pose, Vector2 offset, Vector2[] local)
        {
            if (local == null || local.Length < 2)
            {
                return false;
            }
            begin(local.Length == 2 ? ShapeKind2D.Chain : shapeKind, local.Length);
            for (int i = 0; i < local.Length; i++)
            {
                points[i] = pose.apply(local[i] + offset);
            }
            finish();
            return true;
        }

        void begin(ShapeKind2D shapeKind, int n)
        {
            kind = shapeKind;
            count = n;
            if (points.Length < n)
            {
                points = new Vector2[n];
                normals = new Vector2[n];
            }
        }

        int segmentCount
        {
            get { return kind == ShapeKind2D.Polygon ? count : count - 1; }
        }

        void finish()
        {
            float area = 0f;
            if (kind == ShapeKind2D.Polygon)
            {
                for (int i = 0; i < count; i++)
                {
                    Vector2 a = points[i], b = points[(i + 1) % count];
                    area += a.x * b.y - b.x * a.y;
                }
            }
            float side = area < 0f ? -1f : 1f;
            for (int i = 0; i < segmentCount; i++)
            {
                Vector2 e = points[(i + 1) % count] - points[i];
                float len = e.magnitude;
                normals[i] = len < tiny ? Vector2.zero : new Vector2(e.y, -e.x) * (side / len);
            }
            min = points[0];
            max = points[0];
            for (int i = 1; i < count; i++)
            {
                min = Vector2.Min(min, points[i]);
                max = Vector2.Max(max, points[i]);
            }
        }

        public void translate(Vector2 d)
        {
            center += d;
            for (int i = 0; i < count; i++)
            {
                points[i] += d;
            }
            min += d;
            max += d;
        }

        public bool boundsOverlap(Vector2 otherMin, Vector2 otherMax, float margin)
        {
            return otherMin.x <= max.x + margin && otherMax.x >= min.x - margin && otherMin.y <= max.y + margin && otherMax.y >= min.y - margin;
        }

        public bool nearCircle(Vector2 c, float reach)
        {
            return c.x - reach <= max.x && c.x + reach >= min.x && c.y - reach <= max.y && c.y + reach >= min.y;
        }

        static Vector2 facing(Vector2 n, Vector2 hint)
        {
            return Vector2.Dot(n, hint) < 0f ? -n : n;
        }

        public float separation(Vector2 c, Vector2 hint, out Vector2 normal, out Vector2 point)
        {
            if (kind == ShapeKind2D.Circle)
            {
                Vector2 d = c - center;
                float len = d.magnitude;
                normal = len > tiny ? d / len : hint.sqrMagnitude > tiny * tiny ? hint.normalized : Vector2.up;
                point = center + normal * radius;
                return len - radius;
            }
            int best = -1;
            float bestSide = float.NegativeInfinity;
            if (kind == ShapeKind2D.Polygon)
            {
                for (int i = 0; i < count; i++)
                {
                    Vector2 n = normals[i];
                    if (n.x == 0f && n.y == 0f)
                    {
                        continue;
                    }
                    float s = n.x * (c.x - points[i].x) + n.y * (c.y - points[i].y);
                    if (s > bestSide)
                    {
                        bestSide = s;
                        best = i;
                    }
                }
                if (best >= 0 && bestSide <= 0f)
                {
                    normal = normals[best];
                    point = c - normal * bestSide;
                    return bestSide;
                }
            }
            float bestDistance = float.PositiveInfinity;
            int nearest = 0;
            point = c;
            int segments = segmentCount;
            for (int i = 0; i < segments; i++)
            {
                Vector2 a = points[i], b = points[i + 1 == count ? 0 : i + 1];
                float ex = b.x - a.x, ey = b.y - a.y;
                float len2 = ex * ex + ey * ey;
                float t = len2 < tiny * tiny ? 0f : ((c.x - a.x) * ex + (c.y - a.y) * ey) / len2;
                t = t < 0f ? 0f : t > 1f ? 1f : t;
                float dx = c.x - a.x - ex * t, dy = c.y - a.y - ey * t;
                float d = dx * dx + dy * dy;
                if (d < bestDistance)
                {
                    bestDistance = d;
                    point = new Vector2(a.x + ex * t, a.y + ey * t);
                    nearest = i;
                }
            }
            bestDistance = (float)Math.Sqrt(bestDistance);
            if (bestDistance > tiny)
            {
                normal = (c - point) / bestDistance;
            }
            else if (kind == ShapeKind2D.Polygon)
            {
                normal = normals[nearest];
            }
            else
            {
                normal = normals[nearest] == Vector2.zero ? Vector2.up : facing(normals[nearest], hint);
            }
            return bestDistance;
        }

        public bool cast(Vector2 origin, float r, Vector2 direction, float maxDistance, out float distance, out Vector2 normal)
        {
            distance = float.PositiveInfinity;
            normal = Vector2.zero;
            if (kind == ShapeKind2D.Circle)
            {
                return castCircle(origin, direction, center, r + radius, maxDistance, ref distance, ref normal);
            }
            bool found = false;
            for (int i = 0; i < segmentCount; i++)
            {
                Vector2 a = points[i], b = points[(i + 1) % count], n = normals[i];
                if (n == Vector2.zero)
                {
                    continue;
                }
                found |= castFace(origin, r, direction, a, b, n, maxDistance, ref distance, ref normal);
                if (kind == ShapeKind2D.Chain)
                {
                    found |= castFace(origin, r, direction, a, b, -n, maxDistance, ref distance, ref normal);
                }
            }
            for (int i = 0; i < count; i++)
            {
                found |= castCircle(origin, direction, points[i], r, maxDistance, ref distance, ref normal);
            }
            return found;
        }

        static bool castFace(Vector2 origin, float r, Vector2 direction, Vector2 a, Vector2 b, Vector2 n, float maxDistance, ref float distance, ref Vector2 normal)
        {
            float approach = Vector2.Dot(direction, n);
            if (approach >= 0f)
            {
                return false;
            }
            float gap = Vector2.Dot(origin - a, n) - r;
            if (gap < 0f)
            {
                return false;
            }
            float t = gap / -approach;
            if (t > maxDistance || t >= distance)
            {
                return false;
            }
            Vector2 e = b - a;
            float along = Vector2.Dot(origin + direction * t - a, e) / e.sqrMagnitude;
            if (along < 0f || along > 1f)
            {
                return false;
            }
            distance = t;
            normal = n;
            return true;
        }

        static bool castCircle(Vector2 origin, Vector2 direction, Vector2 c, float r, float maxDistance, ref float distance, ref Vector2 normal)
        {
            if (r <= 0f)
            {
                return false;
            }
            Vector2 m = origin - c;
            float b = Vector2.Dot(m, direction);
            float outside = m.sqrMagnitude - r * r;
            // A cast that starts inside this circle, or moves away from its centre, gets no hit
            // here. By default, Unity's 2D casts report a collider they start inside at distance
            // 0.
            if (outside <= 0f || b > 0f)
            {
                return false;
            }
            float disc = b * b - outside;
            if (disc < 0f)
            {
                return false;
            }
            float t = Math.Max(0f, -b - (float)Math.Sqrt(disc));
            if (t > maxDistance || t >= distance)
            {
                return false;
            }
            distance = t;
            normal = (origin + direction * t - c) / r;
            return true;
        }

        public bool overlapsBox(Vector2 boxCenter, Vector2 axisX, Vector2 axisY, Vector2 half, float tolerance)
        {
            if (kind == ShapeKind2D.Circle)
            {
                Vector2 d = center - boxCenter;
                float x = Vector2.Dot(d, axisX), y = Vector2.Dot(d, axisY);
                float dx = x - Mathf.Clamp(x, -half.x, half.x), dy = y - Mathf.Clamp(y, -half.y, half.y);
                return (float)Math.Sqrt(dx * dx + dy * dy) < radius - tolerance;
            }
            if (kind == ShapeKind2D.Polygon)
            {
                return convexOverlapsBox(0, count, count, boxCenter, axisX, axisY, half, tolerance);
            }
            for (int i = 0; i < count - 1; i++)
            {
                if (convexOverlapsBox(i, 2, 1, boxCenter, axisX, axisY, half, tolerance))
                {
                    return true;
                }
            }
            return false;
        }

        bool convexOverlapsBox(int first, int n, int normalCount, Vector2 boxCenter, Vector2 axisX, Vector2 axisY, Vector2 half, float tolerance)
        {
            if (separates(axisX, first, n, boxCenter, axisX, axisY, half, tolerance) || separates(axisY, first, n, boxCenter, axisX, axisY, half, tolerance))
            {
                return false;
            }
            for (int i = first; i < first + normalCount; i++)
            {
                if (normals[i] != Vector2.zero && separates(normals[i], first, n, boxCenter, axisX, axisY, half, tolerance))
                {
                    return false;
                }
            }
            return true;
        }

        bool separates(Vector2 axis, int first, int n, Vector2 boxCenter, Vector2 axisX, Vector2 axisY, Vector2 half, float tolerance)
        {
            float c = Vector2.Dot(boxCenter, axis);
            float extent = half.x * Math.Abs(Vector2.Dot(axisX, axis)) + half.y * Math.Abs(Vector2.Dot(axisY, axis));
            float lo = float.PositiveInfinity, hi = float.NegativeInfinity;
            for (int i = first; i < first + n; i++)
            {
                float p = Vector2.Dot(points[i], axis);
                lo = Math.Min(lo, p);
                hi = Math.Max(hi, p);
            }
            return hi <= c - extent + tolerance || lo >= c + extent - tolerance;
        }
    }
}
