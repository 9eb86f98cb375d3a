// Stand-in for the Unity engine (UnityEngine): Renderer, MeshRenderer, TrailRenderer and TextMesh; values kept, nothing drawn.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public Material sharedMaterial;
        [NonSerialized] Material _instance;

        public bool enabled { get; set; } = true;

        public Material material
        {
            get
            {
                if (_instance == null || !ReferenceEquals(_instance, sharedMaterial))
                {
                    _instance = sharedMaterial != null ? new Material(sharedMaterial) : new Material((Shader)null) { name = "Default-Material" };
                    _instance.name = _instance.name + " (Instance)";
                    sharedMaterial = _instance;
                }
                return _instance;
            }
            set { sharedMaterial = value; _instance = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public Gradient colorGradient;

        public void Clear() { }
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public Font font;
        public int fontSize;
    }
}
