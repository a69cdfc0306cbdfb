// Stand-in for UnityEngine's rendering (Camera, Renderer, MeshRenderer, MeshFilter, Mesh, MaterialPropertyBlock, RenderTexture, Graphics, QualitySettings, SystemInfo, Rendering.GraphicsDeviceType) (Unity is not on this machine): plain, nothing is drawn; objects keep what is set, and an orthographic camera maps screen and world points for real.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public sealed partial class Camera : Behaviour
    {
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] Color m_BackgroundColor = Color.black;
        [SerializeField] RenderTexture m_TargetTexture;
        float fixedAspect = -1f;

        public bool orthographic { get; set; }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }
        public int pixelWidth { get { return m_TargetTexture != null ? m_TargetTexture.width : Screen.width; } }
        public int pixelHeight { get { return m_TargetTexture != null ? m_TargetTexture.height : Screen.height; } }

        public float aspect
        {
            get { return fixedAspect > 0f ? fixedAspect : pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; }
            set { fixedAspect = value; }
        }

        /// <summary>
        /// An empty body in this stub: nothing is drawn into targetTexture, unlike Unity, where
        /// Render draws the camera's view.
        /// </summary>
        public void Render()
        {
        }

        /// <summary>
        /// The mapping is always orthographic here, whatever orthographic holds. In Unity, a camera
        /// that is not orthographic uses a perspective projection.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = m_OrthographicSize, halfWidth = m_OrthographicSize * aspect;
            return new Vector3(local.x / halfWidth * 0.5f + 0.5f, local.y / halfHeight * 0.5f + 0.5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float vx = position.x / pixelWidth, vy = position.y / pixelHeight;
            Vector3 local = new Vector3((vx * 2f - 1f) * m_OrthographicSize * aspect, (vy * 2f - 1f) * m_OrthographicSize, position.z);
            return transform.position + transform.rotation * local;
        }
    }

    public sealed partial class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public void SetFloat(int nameID, float value) { values[nameID] = value; }
        public void SetColor(int nameID, Color value) { values[nameID] = value; }
        public void SetVector(int nameID, Vector4 value) { values[nameID] = value; }
    }

    public partial class Renderer : Component
    {
        [SerializeField] Material m_Material;
        readonly Dictionary<int, object> propertyBlock = new Dictionary<int, object>();

        /// <summary>
        /// The stored material is returned as is and shared. Unity's material getter gives the
        /// renderer its own copy.
        /// </summary>
        public Material material { get { return m_Material; } set { m_Material = value; } }

        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Bounds local = filter == null ? new Bounds() : filter.mesh.bounds;
                // Only the mesh's size is scaled, so a rotated object keeps an unrotated box here.
                // Unity gives the world box around the rotated mesh.
                return new Bounds(transform.TransformPoint(local.center), Vector3.Scale(local.size, transform.lossyScale));
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.values.Clear();
            foreach (var pair in propertyBlock)
            {
                properties.values[pair.Key] = pair.Value;
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            propertyBlock.Clear();
            foreach (var pair in properties.values)
            {
                propertyBlock[pair.Key] = pair.Value;
            }
        }
    }

    public partial class MeshRenderer : Renderer
    {
    }

    public sealed partial class Mesh : Object
    {
        public Bounds bounds { get; set; }
        public Color[] colors { get; set; } = new Color[0];
    }

    public sealed partial class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;

        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null)
                {
                    m_Mesh = new Mesh();
                }
                return m_Mesh;
            }
            set { m_Mesh = value; }
        }
    }

    public enum RenderTextureFormat
    {
        ARGB32
    }

    public enum RenderTextureReadWrite
    {
        sRGB
    }

    public partial class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth)
        {
        }

        public int antiAliasing { get; set; } = 1;

        public bool Create()
        {
            return true;
        }
    }

    public static partial class Graphics
    {
        /// <summary>
        /// An empty body in this stub: dest is left as it was, while Unity copies source into it.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
        }
    }

    public static partial class QualitySettings
    {
        public static int antiAliasing { get; set; }
        public static int vSyncCount { get; set; } = 1;
    }

    public static partial class SystemInfo
    {
        public static string deviceModel { get { return RuntimeInformation.OSArchitecture + " " + RuntimeInformation.OSDescription; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        /// <summary>
        /// This is fixed at Null here. Unity reports the graphics API the device actually uses.
        /// </summary>
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get { return Rendering.GraphicsDeviceType.Null; } }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Null,
        OpenGLES2,
        OpenGLES3,
        OpenGLCore,
        Vulkan
    }
}
