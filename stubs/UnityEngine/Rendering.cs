// Stand-in for the Unity engine: renderers, sprites, textures, materials, meshes, LineRenderer and the
// URP types (Light2D, UniversalAdditionalCameraData) as plain data; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }

    /// <summary>A shader: only its name (Find returns a plain shader of that name).</summary>
    public class Shader : Object
    {
        /// <summary>Property ids a material made from this shader answers HasProperty for (filled by whoever knows the shader).</summary>
        internal readonly HashSet<int> Properties = new HashSet<int>();

        internal Shader(string shaderName) { name = shaderName; }

        /// <summary>
        /// Always returns a new shader with the given name, even one that does not exist; Unity
        /// returns null when no shader of that name is found.
        /// </summary>
        public static Shader Find(string name) => new Shader(name);
    }

    /// <summary>A material: keywords and property values kept by id.</summary>
    public class Material : Object
    {
        internal readonly Dictionary<int, Color> Colors = new Dictionary<int, Color>();
        internal readonly Dictionary<int, float> Floats = new Dictionary<int, float>();
        internal readonly HashSet<string> Keywords = new HashSet<string>();
        internal Shader ShaderValue;

        /// <summary>A plain material (as Resources gives), without a shader.</summary>
        internal Material() : this((Shader)null) { }

        public Material(Shader shader)
        {
            ShaderValue = shader;
            name = shader != null ? shader.name : "";
        }

        /// <summary>True when the shader declares the property or a value was set for it.</summary>
        public bool HasProperty(int nameID)
            => Colors.ContainsKey(nameID) || Floats.ContainsKey(nameID) || (ShaderValue != null && ShaderValue.Properties.Contains(nameID));

        /// <summary>The main colour.</summary>
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public void EnableKeyword(string keyword) => Keywords.Add(keyword);
        public void SetColor(int nameID, Color value) => Colors[nameID] = value;
        public void SetFloat(int nameID, float value) => Floats[nameID] = value;
    }

    /// <summary>Per-renderer property overrides, kept by name.</summary>
    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, Color> Colors = new Dictionary<string, Color>();

        public MaterialPropertyBlock() { }

        public void SetColor(string name, Color value) => Colors[name] = value;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            Colors.Clear();
            if (other == null) return;
            foreach (var kv in other.Colors) Colors[kv.Key] = kv.Value;
        }
    }

    public class Texture : Object
    {
        internal int Width;
        internal int Height;

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    /// <summary>A texture whose pixels are kept in memory (bottom row first, as the engine orders them).</summary>
    public class Texture2D : Texture
    {
        internal Color[] Pixels;
        static Texture2D s_White;

        /// <summary>A plain texture (as Resources gives), without pixels.</summary>
        internal Texture2D() : this(0, 0, TextureFormat.RGBA32, false) { }

        /// <summary>
        /// The texture format and mip-chain arguments are ignored and every pixel is kept as a
        /// Color, whereas Unity allocates the texture in the requested format with optional
        /// mipmaps.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Width = width;
            Height = height;
            Pixels = new Color[Math.Max(0, width) * Math.Max(0, height)];
        }

        /// <summary>A 4x4 white texture shared by everyone.</summary>
        public static Texture2D whiteTexture
        {
            get
            {
                if (s_White is null || s_White.IsDestroyed)
                {
                    s_White = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                    for (int i = 0; i < s_White.Pixels.Length; i++) s_White.Pixels[i] = Color.white;
                }
                return s_White;
            }
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != Pixels.Length)
            {
                throw new ArgumentException("SetPixels called with invalid number of pixels in the array");
            }
            Array.Copy(colors, Pixels, Pixels.Length);
        }

        /// <summary>Nothing to upload: the pixels are already kept.</summary>
        public void Apply() { }
    }

    /// <summary>A render target: its size and settings only.</summary>
    public class RenderTexture : Texture
    {
        internal readonly int Depth;
        internal readonly RenderTextureFormat Format;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            Width = width;
            Height = height;
            Depth = depth;
            Format = format;
        }

        public int antiAliasing { get; set; } = 1;

        /// <summary>
        /// Does nothing in this stub, unlike Unity, which frees the hardware resources held by the
        /// render texture.
        /// </summary>
        public void Release() { }
    }

    /// <summary>
    /// A sprite: a rectangle of a texture, a pivot (normalised within the rectangle) and pixels per unit.
    /// A plain one (as Resources gives) is 100x100 pixels at 100 per unit, pivot in the centre.
    /// </summary>
    public class Sprite : Object
    {
        internal Texture2D Texture;
        internal Rect Rect = new Rect(0f, 0f, 100f, 100f);
        internal Vector2 Pivot = new Vector2(0.5f, 0.5f);
        internal float PixelsPerUnit = 100f;

        internal Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { Texture = texture, Rect = rect, Pivot = pivot, PixelsPerUnit = pixelsPerUnit };
        }

        public Texture2D texture => Texture;

        /// <summary>Local bounds: the rectangle in units around the pivot (0.2 deep, as the engine gives).</summary>
        public Bounds bounds
        {
            get
            {
                float ppu = PixelsPerUnit != 0f ? PixelsPerUnit : 100f;
                float w = Rect.width / ppu;
                float h = Rect.height / ppu;
                return new Bounds(new Vector3((0.5f - Pivot.x) * w, (0.5f - Pivot.y) * h, 0f), new Vector3(w, h, 0.2f));
            }
        }
    }

    /// <summary>Geometry kept as arrays; bounds follow the vertices.</summary>
    public class Mesh : Object
    {
        Vector3[] verticesValue = new Vector3[0];
        Color[] colorsValue = new Color[0];
        int[] trianglesValue = new int[0];
        internal Bounds LocalBounds;

        public Mesh() { }

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;

        public Vector3[] vertices
        {
            get => (Vector3[])verticesValue.Clone();
            set
            {
                verticesValue = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                RecalculateBounds();
            }
        }

        public Color[] colors
        {
            get => (Color[])colorsValue.Clone();
            set => colorsValue = value != null ? (Color[])value.Clone() : new Color[0];
        }

        public int[] triangles
        {
            get => (int[])trianglesValue.Clone();
            set => trianglesValue = value != null ? (int[])value.Clone() : new int[0];
        }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices?.ToArray();
        public void SetColors(List<Color> inColors) => colors = inColors?.ToArray();
        /// <summary>
        /// The submesh index is ignored, so the list replaces all triangles of the mesh, whereas
        /// Unity sets the triangles of that one submesh only.
        /// </summary>
        public void SetTriangles(List<int> triangles, int submesh) => this.triangles = triangles?.ToArray();

        public void Clear()
        {
            verticesValue = new Vector3[0];
            colorsValue = new Color[0];
            trianglesValue = new int[0];
            LocalBounds = default;
        }

        public void RecalculateBounds()
        {
            if (verticesValue.Length == 0)
            {
                LocalBounds = default;
                return;
            }
            Vector3 min = verticesValue[0], max = verticesValue[0];
            foreach (Vector3 v in verticesValue)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            LocalBounds = new Bounds((min + max) * 0.5f, max - min);
        }
    }

    /// <summary>Anything drawn: enabled state, materials, sorting and a world bounding box.</summary>
    public class Renderer : Component
    {
        Material[] materials = new Material[0];
        MaterialPropertyBlock block;

        public bool enabled { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get => materials.Length > 0 ? materials[0] : null;
            set
            {
                if (materials.Length == 0) materials = new Material[1];
                materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])materials.Clone();
            set => materials = value != null ? (Material[])value.Clone() : new Material[0];
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties?.CopyFrom(block);

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                block = null;
                return;
            }
            block ??= new MaterialPropertyBlock();
            block.CopyFrom(properties);
        }

        /// <summary>The world box around the local bounds (what the renderer draws), or an empty box at the position.</summary>
        public Bounds bounds
        {
            get
            {
                if (!TryLocalBounds(out Bounds local, out bool world))
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                return world ? local : ToWorld(transform, local);
            }
        }

        /// <summary>The bounds in local space (or in world space when <paramref name="world"/>); false when nothing is drawn.</summary>
        internal virtual bool TryLocalBounds(out Bounds local, out bool world)
        {
            local = default;
            world = false;
            return false;
        }

        /// <summary>The axis-aligned world box around a local box carried through the transform.</summary>
        internal static Bounds ToWorld(Transform t, Bounds local)
        {
            Vector3 c = local.center, e = local.extents;
            Vector3 min = default, max = default;
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3(c.x + ((i & 1) == 0 ? -e.x : e.x), c.y + ((i & 2) == 0 ? -e.y : e.y), c.z + ((i & 4) == 0 ? -e.z : e.z));
                Vector3 p = t.TransformPoint(corner);
                if (i == 0)
                {
                    min = p;
                    max = p;
                }
                else
                {
                    min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                    max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
                }
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class SpriteRenderer : Renderer
    {
        static Material s_Default;

        public SpriteRenderer()
        {
            if (s_Default is null || s_Default.IsDestroyed) s_Default = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" };
            sharedMaterial = s_Default;
        }

        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }

        internal override bool TryLocalBounds(out Bounds local, out bool world)
        {
            world = false;
            local = default;
            if (sprite == null) return false;
            Bounds b = sprite.bounds;
            Vector3 c = b.center;
            local = new Bounds(new Vector3(flipX ? -c.x : c.x, flipY ? -c.y : c.y, c.z), b.size);
            return true;
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override bool TryLocalBounds(out Bounds local, out bool world)
        {
            world = false;
            local = default;
            Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
            if (mesh == null) return false;
            local = mesh.LocalBounds;
            return true;
        }
    }

    public class MeshFilter : Component
    {
        Mesh meshValue;

        public Mesh sharedMesh { get => meshValue; set => meshValue = value; }

        /// <summary>The mesh of this filter (the stand-in hands out the shared one rather than a copy).</summary>
        public Mesh mesh
        {
            get
            {
                if (meshValue == null) meshValue = new Mesh { name = gameObject != null ? gameObject.name + " Instance" : "Mesh" };
                return meshValue;
            }
            set => meshValue = value;
        }
    }

    /// <summary>A polyline: positions, widths and colours.</summary>
    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];

        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int numCapVertices { get; set; }

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= positions.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(index), "LineRenderer.SetPosition index out of bounds");
            }
            positions[index] = position;
        }

        public void SetPositions(Vector3[] positions)
        {
            if (positions == null) return;
            int n = Math.Min(positions.Length, this.positions.Length);
            Array.Copy(positions, this.positions, n);
        }

        /// <summary>
        /// The box covers the bare positions, for example (0,0,0) and (2,0,0) give a box 2 wide and
        /// 0 tall, while Unity's line bounds also take in the line width.
        /// </summary>
        internal override bool TryLocalBounds(out Bounds local, out bool world)
        {
            world = useWorldSpace;
            local = default;
            if (positions.Length == 0) return false;
            Vector3 min = positions[0], max = positions[0];
            foreach (Vector3 v in positions)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            local = new Bounds((min + max) * 0.5f, max - min);
            return true;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine.Rendering.Universal
{
    /// <summary>A 2D light of URP: its settings only.</summary>
    public class Light2D : MonoBehaviour
    {
        public enum LightType { Parametric = 0, Freeform = 1, Sprite = 2, Point = 3, Global = 4 }

        public LightType lightType { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float pointLightInnerRadius { get; set; }
        public float pointLightOuterRadius { get; set; } = 1f;
        public float falloffIntensity { get; set; } = 0.5f;
        public bool shadowsEnabled { get; set; }
    }

    /// <summary>URP's extra camera settings.</summary>
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool renderPostProcessing { get; set; }
    }
}
