// Stand-in for UnityEngine.Resources and TextAsset (Unity is not on this machine): loads the files under Resources/ next to the build output.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static partial class Resources
    {
        public static string rootPath = Path.Combine(AppContext.BaseDirectory, "Resources");

        static string findFile(string path)
        {
            string full = Path.Combine(rootPath, path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir))
            {
                return null;
            }
            string fileName = Path.GetFileName(full);
            // A path that keeps its file extension also matches here. Unity wants the path without
            // it.
            return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == fileName || Path.GetFileName(f) == fileName).OrderBy(f => f).FirstOrDefault();
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string file = findFile(path);
            if (file == null)
            {
                return null;
            }
            if (file.EndsWith(".json") && (systemTypeInstance == typeof(GameObject) || typeof(Component).IsAssignableFrom(systemTypeInstance)))
            {
                return Views.load(file, path, systemTypeInstance);
            }
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
            }
            // Other asset types, such as textures, give null in this stub, where Unity would load
            // them.
            return null;
        }
    }

    public partial class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            data = Encoding.UTF8.GetBytes(text);
        }

        internal TextAsset(byte[] bytes)
        {
            data = bytes;
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(data); }
        }

        public byte[] bytes
        {
            get { return data; }
        }

        public override string ToString()
        {
            return text;
        }
    }
}
