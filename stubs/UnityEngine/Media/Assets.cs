// Stand-in for the Unity engine (UnityEngine): plain assets (Texture, Texture2D, Sprite, Mesh, Font, Shader, Gradient, TextAsset).
using System.Text;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public sealed class Sprite : Object { }

    public sealed class Mesh : Object { }

    public sealed class Font : Object { }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader with that name, never null, where Unity's Shader.Find
        /// returns null when no shader of that name exists.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    [System.Serializable]
    public class Gradient { }

    public class TextAsset : Object
    {
        readonly byte[] _bytes;

        public TextAsset() : this("") { }
        public TextAsset(string text) { _bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { _bytes = bytes ?? new byte[0]; }

        public string text { get { return Encoding.UTF8.GetString(_bytes); } }
        public byte[] bytes { get { return _bytes; } }
        public override string ToString() { return text; }
    }
}
