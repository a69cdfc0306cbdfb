/*
 * Draws an outline around a UI graphic by stacking eight offset, recoloured copies of its mesh
 * under the original. ModifyMesh reads the triangle stream into the reused verts list and runs
 * ApplyShadow once per direction: the four diagonals, then left and right, then up and down. Each
 * pass works on the block of untouched vertices the previous pass appended, so N vertices grow to
 * 9N and the original geometry comes last, drawn on top. The colour, distance and alpha setters
 * mark the graphic's vertices dirty so the mesh is rebuilt.
 */
using System.Collections.Generic;

namespace UnityEngine.UI.Extensions
{
    /// <summary>
    /// Nicer Outline Effect
    /// </summary>
    [AddComponentMenu("UI/Effects/Extensions/Nicer Outline")]
    public sealed class NicerOutline : BaseMeshEffect
    {
        /// <summary>
        /// When false and this object's Text uses best fit, the offset is scaled by the font size
        /// best fit actually chose.
        /// </summary>
        [SerializeField] private bool m_UseFixedDistance = false;
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField] private bool m_UseGraphicAlpha = true;

        #region Properties
        public Color effectColor
        {
            get { return m_EffectColor; }
            set
            {
                m_EffectColor = value;
                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        public Vector2 effectDistance
        {
            get { return m_EffectDistance; }
            set
            {
                // Each axis is clamped to [-600, 600] before the change test; for example (700,
                // -800) becomes (600, -600).
                if (value.x > 600)
                    value.x = 600;
                if (value.x < -600)
                    value.x = -600;
                if (value.y > 600)
                    value.y = 600;
                if (value.y < -600)
                    value.y = -600;

                // An unchanged value returns early so no mesh rebuild is requested.
                if (m_EffectDistance == value)
                    return;
                m_EffectDistance = value;

                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        public bool useFixedDistance
        {
            get { return m_UseFixedDistance; }
            set { m_UseFixedDistance = value; }
        }

        public bool useGraphicAlpha
        {
            get { return m_UseGraphicAlpha; }
            set
            {
                m_UseGraphicAlpha = value;
                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }
        #endregion

        #region Mesh
        /// <summary>
        /// Reused across ModifyMesh calls and cleared at the start of each one.
        /// </summary>
        private List<UIVertex> verts = new List<UIVertex>(1000);

        /// <summary>
        /// For each vertex in [start, end), appends an untouched copy and rewrites the vertex in
        /// place with the offset and shadow colour, so the shifted copy stays in the earlier slot
        /// and the original moves to the end of the list.
        /// </summary>
        private void ApplyShadowZeroAlloc(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            UIVertex vt;

            // Reserving room for every appended vertex up front keeps Add from resizing the list
            // partway through the loop.
            int neededCpacity = verts.Count + (end - start);
            if (verts.Capacity < neededCpacity)
                verts.Capacity = neededCpacity;

            // not recall verts.Count because it changes by AddVert
            for (int i = start; i < end; ++i)
            {
                // no alloc => vertex returns directly copy From the current inspected element
                vt = verts[i];

                // no alloc
                verts.Add(vt);

                // vertex "pointer" which stores current computed value
                Vector3 v = vt.position;

                // apply for current computed vertex
                v.x += x;
                v.y += y;
                vt.position = v;

                /// Color does not count here in algorigthm => stays the same for the 4 corners
                Color32 newColor = color;
                // Scales the effect alpha by the source vertex alpha, read before the write-back
                // so it is still the original: effect alpha 128 over vertex alpha 255 gives 128,
                // and over vertex alpha 0 gives 0.
                if (m_UseGraphicAlpha)
                {
                    byte r = newColor.a;
                    UIVertex v2 = verts[i];
                    newColor.a = (byte)((r * v2.color.a) / 255);
                }
                vt.color = newColor;

                // Apply "mutated" vertex in source list
                verts[i] = vt;
            }
        }

        private void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            int neededCpacity = verts.Count + (end - start);
            if (verts.Capacity < neededCpacity)
                verts.Capacity = neededCpacity;

            ApplyShadowZeroAlloc(verts, color, start, end, x, y);
        }

        /// <summary>
        /// Applies the shadow.
        /// </summary>
        /// <param name="vh">Target VertexHelper</param>
        public override void ModifyMesh(VertexHelper vh)
		{
            // An inactive effect leaves the mesh as it is.
            if (!IsActive())
                return;

            verts.Clear();
            vh.GetUIVertexStream(verts);
            Text text = base.GetComponent<Text>();
            float scaleFactor = 1;
            // Example: fontSizeUsedForBestFit 20 with resizeTextMaxSize 41 gives 20 / 40 = 0.5, so
            // a distance of (1, -1) becomes (0.5, -0.5).
            if (!useFixedDistance && text && text.resizeTextForBestFit)
            {
                scaleFactor = (float) text.cachedTextGenerator.fontSizeUsedForBestFit / (text.resizeTextMaxSize - 1);
            }

            float x = effectDistance.x * scaleFactor;
            float y = effectDistance.y * scaleFactor;
            int start = 0;
            int end = verts.Count;

            // Each call passes verts.Count as its end, which equals end at that point; start then
            // moves to the block of originals just appended. With N source vertices, the first
            // pass leaves shadows in [0, N) and originals in [N, 2N).
            ApplyShadow(verts, effectColor, start, verts.Count, x, y);
            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, x, -y);
            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, -x, y);
            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, -x, -y);
            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, x, 0);
            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, -x, 0);
            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, 0, y);
            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, 0, -y);
            start = end;
            end = verts.Count;

            // The VertexHelper is refilled with the whole stream: 8N shadow vertices followed by
            // the N original vertices.
            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
		}

        #endregion
    }
}
