// Stand-in for the Unity engine (UnityEngine): Gizmos; every Draw* call is recorded in Gizmos.Drawn, nothing drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct GizmoDraw
    {
        public string shape;
        public Vector3 center, size;
        public float radius;
        public Mesh mesh;
        public Color color;
        public Matrix4x4 matrix;
        public Vector3 worldCenter { get { return matrix.MultiplyPoint3x4(center); } }
    }

    public static class Gizmos
    {
        public static Color color = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static readonly List<GizmoDraw> Drawn = new List<GizmoDraw>();

        static Gizmos()
        {
            EngineHost.OnReset(() => { color = Color.white; matrix = Matrix4x4.identity; Drawn.Clear(); });
        }

        static void Add(string shape, Vector3 center, Vector3 size, float radius, Mesh mesh)
        {
            Drawn.Add(new GizmoDraw { shape = shape, center = center, size = size, radius = radius, mesh = mesh, color = color, matrix = matrix });
        }

        public static void DrawCube(Vector3 center, Vector3 size) { Add("Cube", center, size, 0f, null); }
        public static void DrawSphere(Vector3 center, float radius) { Add("Sphere", center, Vector3.zero, radius, null); }
        public static void DrawMesh(Mesh mesh) { Add("Mesh", Vector3.zero, Vector3.one, 0f, mesh); }
    }
}
