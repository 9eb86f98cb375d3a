// Stand-in for the ProBuilder2 plug-in: a pb_Object made of quad faces with local-space vertices; face colours and materials kept, nothing drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProBuilder2.Common
{
    public enum Axis { Right, Left, Up, Down, Forward, Backward }

    public static class pb_Constant
    {
        public static Material DefaultMaterial;
    }

    public class pb_Face
    {
        public int[] indices;
        public int[] distinctIndices;
        public Material material;
        public Color color = Color.white;

        public pb_Face(int[] indices)
        {
            this.indices = indices;
            distinctIndices = indices.Distinct().ToArray();
        }
    }

    public class pb_Object : MonoBehaviour
    {
        public pb_Face[] faces { get; private set; } = new pb_Face[0];
        public Vector3[] vertices { get; private set; } = new Vector3[0];

        internal void SetGeometry(Vector3[] vertices, pb_Face[] faces)
        {
            this.vertices = vertices;
            this.faces = faces;
        }

        public void SetFaceMaterial(pb_Face[] faces, Material material)
        {
            foreach (var face in faces) face.material = material;
        }

        public void SetFaceColor(pb_Face face, Color color) { face.color = color; }

        /// <summary>
        /// These three calls do nothing here, so no Unity mesh is ever built. In ProBuilder they
        /// build the mesh and refresh its geometry and colours.
        /// </summary>
        public void ToMesh() { }
        public void Refresh() { }
        public void RefreshColors() { }
    }
}

namespace ProBuilder2.MeshOperations
{
    using ProBuilder2.Common;

    public static class pb_ShapeGenerator
    {
        // A width x height plane centred on the origin, facing axis, cut into widthCuts x heightCuts quads.
        public static pb_Object PlaneGenerator(float width, float height, int widthCuts, int heightCuts, Axis axis, bool smooth)
        {
            int columns = Mathf.Max(1, widthCuts), rows = Mathf.Max(1, heightCuts);
            var vertices = new List<Vector3>();
            var faces = new List<pb_Face>();
            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < columns; x++)
                {
                    float x0 = width * x / columns - width / 2f, x1 = width * (x + 1) / columns - width / 2f;
                    float y0 = height * y / rows - height / 2f, y1 = height * (y + 1) / rows - height / 2f;
                    int i = vertices.Count;
                    vertices.Add(Place(x0, y0, axis));
                    vertices.Add(Place(x1, y0, axis));
                    vertices.Add(Place(x0, y1, axis));
                    vertices.Add(Place(x1, y1, axis));
                    faces.Add(new pb_Face(new[] { i, i + 1, i + 2, i + 1, i + 3, i + 2 }));
                }
            }
            // Only a pb_Object is added to the new object here, with no MeshFilter or MeshRenderer
            // as on a shape made by ProBuilder.
            var pb = new GameObject("Plane").AddComponent<pb_Object>();
            pb.SetGeometry(vertices.ToArray(), faces.ToArray());
            return pb;
        }

        private static Vector3 Place(float a, float b, Axis axis)
        {
            switch (axis)
            {
                case Axis.Right: return new Vector3(0f, b, -a);
                case Axis.Left: return new Vector3(0f, b, a);
                case Axis.Down: return new Vector3(a, 0f, -b);
                case Axis.Forward: return new Vector3(-a, b, 0f);
                case Axis.Backward: return new Vector3(a, b, 0f);
                default: return new Vector3(a, 0f, b);
            }
        }
    }
}
