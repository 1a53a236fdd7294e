// Stand-in for Unity: plain rendering data (Camera, Light, Shader, Material, MaterialPropertyBlock, Mesh, renderers, Graphics, GL, Gizmos).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public class Camera : Behaviour
    {
        // The first enabled camera on an active object tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                {
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                }
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float aperture { get; set; } = 16f;
        public float focusDistance { get; set; } = 10f;
        public bool usePhysicalProperties { get; set; }
        public RenderTexture targetTexture { get; set; }

        // No scene is drawn: the target keeps its (blank) pixels.
        public void Render()
        {
            if (targetTexture != null && !targetTexture.created) targetTexture.Create();
        }
    }

    public class Light : Behaviour
    {
        public LightShadows shadows { get; set; } = LightShadows.None;
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
    }

    public class Shader : Object
    {
        static readonly object gate = new object();
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly List<string> idNames = new List<string>();

        Shader()
        {
        }

        // Every name is found; the same name gives the same shader.
        public static Shader Find(string name)
        {
            // Unlike Unity, which returns null for a shader it cannot find, this never fails.
            lock (gate)
            {
                if (!found.TryGetValue(name, out Shader shader) || shader == null)
                {
                    found[name] = shader = new Shader { name = name };
                }
                return shader;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (gate)
            {
                if (!ids.TryGetValue(name, out int id))
                {
                    id = idNames.Count + 1;
                    ids[name] = id;
                    idNames.Add(name);
                }
                return id;
            }
        }

        internal static string NameOf(int id)
        {
            lock (gate)
            {
                return id >= 1 && id <= idNames.Count ? idNames[id - 1] : "#" + id;
            }
        }
    }

    // Named properties in dictionaries. A new material has _Color/_BaseColor (white) and _MainTex/_BaseColorMap (none).
    public class Material : Object
    {
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Material(Shader shader)
        {
            if (shader == null) throw new ArgumentNullException(nameof(shader));
            this.shader = shader;
            colors["_Color"] = Color.white;
            colors["_BaseColor"] = Color.white;
            textures["_MainTex"] = null;
            textures["_BaseColorMap"] = null;
        }

        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            name = source.name;
            shader = source.shader;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            vectors = new Dictionary<string, Vector4>(source.vectors);
            textures = new Dictionary<string, Texture>(source.textures);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : default(Color);
        public Color GetColor(int nameID) => GetColor(Shader.NameOf(nameID));
        public void SetColor(string name, Color value) => colors[name] = value;
        public void SetColor(int nameID, Color value) => SetColor(Shader.NameOf(nameID), value);
        public float GetFloat(string name) => floats.TryGetValue(name, out float f) ? f : 0f;
        public float GetFloat(int nameID) => GetFloat(Shader.NameOf(nameID));
        public void SetFloat(string name, float value) => floats[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(Shader.NameOf(nameID), value);
        public void SetVector(string name, Vector4 value) => vectors[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out Texture t) ? t : null;
        public void SetTexture(string name, Texture value) => textures[name] = value;

        /// <summary>
        /// A property exists once it has been set, or if it is one of the four defaults, whatever
        /// the shader. In Unity, the shader defines which properties a material has.
        /// </summary>
        public bool HasProperty(string name)
        {
            return colors.ContainsKey(name) || floats.ContainsKey(name) || vectors.ContainsKey(name) || textures.ContainsKey(name);
        }

        public bool HasProperty(int nameID) => HasProperty(Shader.NameOf(nameID));

        // Nothing is drawn; the pass is always available.
        public bool SetPass(int pass) => pass >= 0;
    }

    public class MaterialPropertyBlock
    {
        internal Dictionary<int, Color> colors = new Dictionary<int, Color>();
        internal Dictionary<int, float> floats = new Dictionary<int, float>();

        public bool isEmpty => colors.Count == 0 && floats.Count == 0;

        public void Clear()
        {
            colors.Clear();
            floats.Clear();
        }

        public void SetColor(int nameID, Color value) => colors[nameID] = value;
        public void SetFloat(int nameID, float value) => floats[nameID] = value;
        public Color GetColor(int nameID) => colors.TryGetValue(nameID, out Color c) ? c : default(Color);
        public float GetFloat(int nameID) => floats.TryGetValue(nameID, out float f) ? f : 0f;
    }

    public class Mesh : Object
    {
        readonly List<Vector3> vertices = new List<Vector3>();
        readonly List<Color> colors = new List<Color>();
        readonly Dictionary<int, List<Vector2>> uvs = new Dictionary<int, List<Vector2>>();
        readonly Dictionary<int, List<int>> triangles = new Dictionary<int, List<int>>();

        public int vertexCount => vertices.Count;
        public Bounds bounds { get; set; }

        public void SetVertices(List<Vector3> inVertices)
        {
            vertices.Clear();
            vertices.AddRange(inVertices);
            RecalculateBounds();
        }

        public void SetUVs(int channel, List<Vector2> uvs) => this.uvs[channel] = new List<Vector2>(uvs);

        public void SetColors(List<Color> inColors)
        {
            colors.Clear();
            colors.AddRange(inColors);
        }

        public void SetTriangles(List<int> triangles, int submesh)
        {
            if (triangles.Count % 3 != 0) throw new ArgumentException("Mesh.SetTriangles: index count must be a multiple of 3");
            foreach (int i in triangles)
            {
                if (i < 0 || i >= vertices.Count) throw new ArgumentException("Mesh.SetTriangles: index out of range");
            }
            this.triangles[submesh] = new List<int>(triangles);
            RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (vertices.Count == 0) { bounds = default(Bounds); return; }
            Vector3 min = vertices[0], max = vertices[0];
            foreach (Vector3 v in vertices)
            {
                min = new Vector3(MathF.Min(min.x, v.x), MathF.Min(min.y, v.y), MathF.Min(min.z, v.z));
                max = new Vector3(MathF.Max(max.x, v.x), MathF.Max(max.y, v.y), MathF.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Local box of a mesh; a unit quad in the XY plane when there is no mesh or it is empty.
        internal static void LocalBox(Mesh mesh, out Vector3 center, out Vector3 size)
        {
            if (mesh != null && mesh.vertexCount > 0)
            {
                center = mesh.bounds.center;
                size = mesh.bounds.extents * 2f;
                return;
            }
            center = Vector3.zero;
            size = new Vector3(1f, 1f, 0f);
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            get
            {
                // This returns the shared mesh itself and creates an empty one when there is none.
                // Unity instead gives this filter its own copy of a shared mesh, so edits here
                // also reach every other user of that mesh.
                if (sharedMesh == null) sharedMesh = new Mesh();
                return sharedMesh;
            }
            set => sharedMesh = value;
        }
    }

    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        Material instance;
        MaterialPropertyBlock block;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set
            {
                Material[] next = shared.Length > 0 ? (Material[])shared.Clone() : new Material[1];
                next[0] = value;
                shared = next;
            }
        }

        // This renderer's own copy of its first material, made on first use (a default one when it has none).
        public Material material
        {
            get
            {
                if (instance == null || !ReferenceEquals(sharedMaterial, instance))
                {
                    Material source = sharedMaterial;
                    instance = source != null ? new Material(source) { name = source.name + " (Instance)" } : new Material(Shader.Find("HDRP/Lit"));
                    sharedMaterial = instance;
                }
                return instance;
            }
            set => sharedMaterial = value;
        }

        // The first slot is this renderer's own copy (see material); the others are shared.
        public Material[] materials
        {
            get
            {
                // Only the first slot is copied, unlike Unity, which gives the renderer its own
                // copy of every slot.
                _ = material;
                return (Material[])shared.Clone();
            }
            set => shared = value != null ? (Material[])value.Clone() : new Material[0];
        }

        public Bounds bounds => LocalBox(out Vector3 center, out Vector3 size)
            ? Shape.Box(transform, center, size).ToBounds()
            : new Bounds(transform.position, Vector3.zero);

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null || properties.isEmpty) { block = null; return; }
            block = new MaterialPropertyBlock
            {
                colors = new Dictionary<int, Color>(properties.colors),
                floats = new Dictionary<int, float>(properties.floats)
            };
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.Clear();
            if (block == null) return;
            foreach (KeyValuePair<int, Color> p in block.colors) properties.colors[p.Key] = p.Value;
            foreach (KeyValuePair<int, float> p in block.floats) properties.floats[p.Key] = p.Value;
        }

        internal virtual bool LocalBox(out Vector3 center, out Vector3 size)
        {
            center = size = Vector3.zero;
            return false;
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override bool LocalBox(out Vector3 center, out Vector3 size)
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            Mesh.LocalBox(filter != null ? filter.sharedMesh : null, out center, out size);
            return filter != null;
        }
    }

    /// <summary>
    /// There is no LocalBox override, so bounds is a zero-size box at the transform's position.
    /// Unity computes the skinned mesh's bounds.
    /// </summary>
    public class SkinnedMeshRenderer : Renderer
    {
    }

    public static class Graphics
    {
        // Copies the source's pixels onto the target, nearest sample.
        public static void Blit(Texture source, RenderTexture dest)
        {
            // A null dest does nothing here, where Unity draws to the screen. RenderTexture.active
            // is left as it was, whereas Unity leaves dest active after a blit.
            if (source == null || dest == null) return;
            byte[] from = source.gpu;
            byte[] to = dest.Pixels();
            int sw = source.width, sh = source.height, dw = dest.width, dh = dest.height;
            for (int y = 0; y < dh; y++)
            {
                int sy = y * sh / dh;
                for (int x = 0; x < dw; x++)
                {
                    int d = (y * dw + x) * 4;
                    if (from == null) { to[d] = to[d + 1] = to[d + 2] = to[d + 3] = 0; continue; }
                    Buffer.BlockCopy(from, (sy * sw + x * sw / dw) * 4, to, d, 4);
                }
            }
        }

        // There is no rasterizer: the mesh is checked and not drawn.
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
        {
            if (mesh == null) throw new ArgumentNullException(nameof(mesh));
        }
    }

    public static class GL
    {
        static readonly Stack<Vector4> saved = new Stack<Vector4>();
        static Vector4 pixelMatrix;

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            RenderTexture target = RenderTexture.active;
            // With no active texture nothing is cleared, whereas Unity clears the screen.
            // clearDepth has no effect because there is no depth buffer.
            if (!clearColor || target == null) return;
            byte[] px = target.Pixels();
            byte[] c = Texture.ToBytes(backgroundColor);
            for (int i = 0; i < px.Length; i += 4) Buffer.BlockCopy(c, 0, px, i, 4);
        }

        public static void LoadPixelMatrix(float left, float right, float bottom, float top)
        {
            pixelMatrix = new Vector4(left, right, bottom, top);
        }

        public static void PushMatrix() => saved.Push(pixelMatrix);

        public static void PopMatrix()
        {
            if (saved.Count > 0) pixelMatrix = saved.Pop();
        }
    }

    // Editor drawing only: nothing is drawn in the stand-in.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling = true) { }
        public static void DrawWireMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
    }
}
