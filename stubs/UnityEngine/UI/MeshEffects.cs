// Stand-in for UnityEngine.UI's mesh effects and text generation (BaseMeshEffect, VertexHelper, UIVertex, TextGenerator, Text.cachedTextGenerator) (Unity is not on this machine): plain, nothing is drawn; a vertex helper keeps the vertices it is given, and a text's generator reports its lines as the text's own line breaks.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
    }

    public partial struct UILineInfo
    {
        public int startCharIdx;
    }

    public sealed partial class TextGenerator
    {
        readonly List<UILineInfo> lineList = new List<UILineInfo>();

        internal TextGenerator(string text, int fontSizeUsedForBestFit)
        {
            this.fontSizeUsedForBestFit = fontSizeUsedForBestFit;
            lineList.Add(new UILineInfo { startCharIdx = 0 });
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\n')
                {
                    lineList.Add(new UILineInfo { startCharIdx = i + 1 });
                }
            }
        }

        public int fontSizeUsedForBestFit { get; }

        public IList<UILineInfo> lines
        {
            get { return lineList.AsReadOnly(); }
        }

        public int lineCount
        {
            get { return lineList.Count; }
        }
    }
}

namespace UnityEngine.UI
{
    public partial class Text
    {
        public TextGenerator cachedTextGenerator
        {
            get { return new TextGenerator(text, resizeTextForBestFit ? resizeTextMaxSize : fontSize); }
        }
    }

    public partial class VertexHelper
    {
        readonly List<UIVertex> vertices = new List<UIVertex>();

        public void Clear()
        {
            vertices.Clear();
        }

        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            stream.AddRange(vertices);
        }

        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            vertices.AddRange(verts);
        }
    }

    public abstract partial class BaseMeshEffect : EventSystems.UIBehaviour
    {
        public Graphic graphic
        {
            get { return GetComponent<Graphic>(); }
        }

        public abstract void ModifyMesh(VertexHelper vh);
    }
}
