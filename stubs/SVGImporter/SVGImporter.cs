// Stand-in for SVG Importer (SVGImporter) (vector art is not imported or drawn here): an SVGAsset is a plain asset with no mesh, and SVGImage and SVGRenderer keep the graphic, colour, materials and sorting the game sets.
using UnityEngine;
using UnityEngine.UI;

namespace SVGImporter
{
    public class SVGAsset : ScriptableObject
    {
        /// <summary>
        /// The mesh is always null here, whereas SVG Importer gives the mesh built from the
        /// imported art.
        /// </summary>
        public Mesh sharedMesh
        {
            get { return null; }
        }
    }

    public class SVGImage : MaskableGraphic
    {
        [SerializeField] SVGAsset m_vectorGraphics;

        public SVGAsset vectorGraphics
        {
            get { return m_vectorGraphics; }
            set { m_vectorGraphics = value; }
        }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class SVGRenderer : MonoBehaviour
    {
        [SerializeField] SVGAsset m_vectorGraphics;
        [SerializeField] Color m_color = Color.white;
        [SerializeField] Material m_opaqueMaterial;
        [SerializeField] Material m_transparentMaterial;
        [SerializeField] string m_sortingLayerName = "Default";
        [SerializeField] int m_sortingOrder;

        public SVGAsset vectorGraphics
        {
            get { return m_vectorGraphics; }
            set { m_vectorGraphics = value; }
        }

        public Color color
        {
            get { return m_color; }
            set { m_color = value; }
        }

        public Material opaqueMaterial
        {
            get { return m_opaqueMaterial; }
            set { m_opaqueMaterial = value; }
        }

        public Material transparentMaterial
        {
            get { return m_transparentMaterial; }
            set { m_transparentMaterial = value; }
        }

        public string sortingLayerName
        {
            get { return m_sortingLayerName; }
            set { m_sortingLayerName = value; }
        }

        public int sortingOrder
        {
            get { return m_sortingOrder; }
            set { m_sortingOrder = value; }
        }

        public MeshRenderer meshRenderer
        {
            get { return GetComponent<MeshRenderer>(); }
        }

        /// <summary>
        /// This method and UpdateRenderer do nothing here, so the values set on this component
        /// never reach the MeshRenderer.
        /// </summary>
        public void UpdateMaterials()
        {
        }

        public void UpdateRenderer()
        {
        }
    }
}
