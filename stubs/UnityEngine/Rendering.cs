// Stand-in for the Unity engine: meshes, renderers, lights, materials, textures and sprites as plain data; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Meshes, renderers, lights, materials and textures hold their values as plain data, and
    /// nothing is drawn or uploaded. Unlike Unity, Shader.Find makes and keeps a shader for any
    /// name rather than giving null for an unknown one, and the built-in cube and sphere are
    /// generated here in code.
    /// </summary>
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point, Area }

    public struct BoneWeight
    {
        public int boneIndex0;
        public float weight0;
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public int[] triangles = new int[0];
        public BoneWeight[] boneWeights = new BoneWeight[0];
        public Matrix4x4[] bindposes = new Matrix4x4[0];
        public Bounds bounds;

        // Each vertex gets the area-weighted mean of its faces' normals; front faces wind clockwise.
        public void RecalculateNormals()
        {
            var n = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                Vector3 face = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                n[a] += face;
                n[b] += face;
                n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            Vector3 lo = vertices[0], hi = vertices[0];
            foreach (Vector3 v in vertices)
            {
                lo = new Vector3(Mathf.Min(lo.x, v.x), Mathf.Min(lo.y, v.y), Mathf.Min(lo.z, v.z));
                hi = new Vector3(Mathf.Max(hi.x, v.x), Mathf.Max(hi.y, v.y), Mathf.Max(hi.z, v.z));
            }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;
        public Material sharedMaterial;
        MaterialPropertyBlock propertyBlock;

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.colors.Clear();
            if (propertyBlock != null) foreach (KeyValuePair<string, Color> c in propertyBlock.colors) properties.colors[c.Key] = c.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            propertyBlock = new MaterialPropertyBlock();
            foreach (KeyValuePair<string, Color> c in properties.colors) propertyBlock.colors[c.Key] = c.Value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public Transform rootBone;
        public bool updateWhenOffscreen;
    }

    public class LineRenderer : Renderer
    {
        public bool useWorldSpace = true;
        public float widthMultiplier = 1f;
        public int numCapVertices;
        public Color startColor = Color.white, endColor = Color.white;
        [SerializeField] Vector3[] positions = { Vector3.zero, Vector3.forward };

        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float range = 10f;
        public float intensity = 1f;
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        Shader() { }

        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out Shader s)) shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }

        public Shader shader { get; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : default;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public void SetColor(string name, Color value) => colors[name] = value;
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        readonly int width, height;
        readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        // Coordinates wrap round, as with the engine's default repeat mode.
        public void SetPixel(int x, int y, Color color) => pixels[(y % height + height) % height * width + (x % width + width) % width] = color;
        public void Apply() { } // the engine uploads to the GPU here
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// The rect and pivot are ignored here, while Unity's sprite keeps both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> builtins = new Dictionary<string, Object>();

        // "Cube.fbx" is a unit cube and "Sphere.fbx" a sphere one unit across, both centred on the origin.
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (!builtins.TryGetValue(path, out Object o)) builtins[path] = o = path == "Cube.fbx" ? Cube() : path == "Sphere.fbx" ? Sphere() : null;
            return o as T;
        }

        static Mesh Cube()
        {
            var mesh = new Mesh { name = "Cube" };
            var v = new Vector3[8];
            // This cube shares its 8 corners between faces, so the normal RecalculateNormals gives
            // a corner mixes the three faces meeting there, unlike Unity's cube, whose 24 vertices
            // give each face flat normals.
            for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
            mesh.vertices = v;
            mesh.triangles = new[] { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5, 0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3 };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        static Mesh Sphere()
        {
            // Only 8 rings by 12 segments, much coarser than Unity's built-in sphere.
            const int rings = 8, segments = 12;
            var mesh = new Mesh { name = "Sphere" };
            var v = new List<Vector3>();
            var tris = new List<int>();
            for (int r = 0; r <= rings; r++)
            {
                for (int s = 0; s <= segments; s++)
                {
                    float lat = Mathf.PI * r / rings, lon = 2f * Mathf.PI * s / segments;
                    v.Add(new Vector3(Mathf.Sin(lat) * Mathf.Cos(lon), -Mathf.Cos(lat), Mathf.Sin(lat) * Mathf.Sin(lon)) * 0.5f);
                    if (r == rings || s == segments) continue;
                    int a = r * (segments + 1) + s, b = a + segments + 1;
                    tris.AddRange(new[] { a, b, a + 1, a + 1, b, b + 1 });
                }
            }
            mesh.vertices = v.ToArray();
            mesh.triangles = tris.ToArray();
            mesh.normals = Array.ConvertAll(mesh.vertices, p => p.normalized);
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
