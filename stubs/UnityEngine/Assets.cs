// Stand-in for Unity's asset types (Unity is not on this machine): plain holders of what is set on them; nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Sprite : Object
    {
        public Rect rect { get; set; }
        public Texture2D texture { get; set; }
    }

    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public partial class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public partial class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static Shader Find(string name)
        {
            // A new shader is returned for any name, unlike Unity, which returns null when no
            // shader of that name is found.
            return new Shader { name = name };
        }

        public static int PropertyToID(string name)
        {
            int id;
            if (!ids.TryGetValue(name, out id))
            {
                id = ids.Count + 1;
                ids[name] = id;
            }
            return id;
        }
    }

    public partial class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            properties = new Dictionary<string, object>(source.properties);
        }

        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public void SetFloat(string name, float value) { properties[name] = value; }
        public void SetFloat(int nameID, float value) { properties["#" + nameID] = value; }
        public float GetFloat(string name) { object v; return properties.TryGetValue(name, out v) ? (float)v : 0f; }
        public float GetFloat(int nameID) { return GetFloat("#" + nameID); }
        public void SetColor(string name, Color value) { properties[name] = value; }
        public void SetColor(int nameID, Color value) { properties["#" + nameID] = value; }
        public Color GetColor(string name) { object v; return properties.TryGetValue(name, out v) ? (Color)v : Color.white; }
        public void SetVector(string name, Vector4 value) { properties[name] = value; }
        public void SetVector(int nameID, Vector4 value) { properties["#" + nameID] = value; }
        public Vector4 GetVector(string name) { object v; return properties.TryGetValue(name, out v) ? (Vector4)v : Vector4.zero; }
        /// <summary>
        /// This is true only for properties set on this material, unlike Unity, which checks
        /// whether the material's shader declares the property.
        /// </summary>
        public bool HasProperty(string name) { return properties.ContainsKey(name); }
    }
}
