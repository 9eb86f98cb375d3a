// Stand-in for the Unity engine (UnityEngine): Material, named colour properties kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var kv in source._colors) _colors[kv.Key] = kv.Value;
        }

        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public void SetColor(string name, Color value) { _colors[name] = value; }
        /// <summary>
        /// A name never set gives default(Color), all four components zero, and the shader's
        /// properties are never checked, unlike Unity.
        /// </summary>
        public Color GetColor(string name)
        {
            Color c;
            return _colors.TryGetValue(name, out c) ? c : default(Color);
        }
    }
}
