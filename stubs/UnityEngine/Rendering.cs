/*
 * Stand-in for Unity: rendering is not done. Meshes, materials, textures and cameras keep what they
 * are given; Graphics.Blit and Gizmos keep what they were asked to draw, so it can be read back.
 */
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum MeshTopology { Triangles }

    public sealed class Mesh : Object
    {
        Vector3[] vertexArray = new Vector3[0];
        Vector2[] uvArray = new Vector2[0];
        Color[] colorArray = new Color[0];
        Color32[] color32Array = new Color32[0];
        List<int[]> submeshes = new List<int[]> { new int[0] };

        public Vector3[] vertices { get { return vertexArray.ToArray(); } set { vertexArray = value.ToArray(); } }
        public Vector2[] uv { get { return uvArray.ToArray(); } set { uvArray = value.ToArray(); } }
        public Color[] colors { get { return colorArray.ToArray(); } set { colorArray = value.ToArray(); } }
        public Color32[] colors32 { get { return color32Array.ToArray(); } set { color32Array = value.ToArray(); } }
        public Bounds bounds { get; set; }

        public int subMeshCount
        {
            get { return submeshes.Count; }
            set { while (submeshes.Count < value) submeshes.Add(new int[0]); submeshes.RemoveRange(value, submeshes.Count - value); }
        }

        public int[] triangles
        {
            get { return submeshes.SelectMany(s => s).ToArray(); }
            // Unity recalculates the bounds when triangles are assigned; this setter leaves bounds
            // unchanged until RecalculateBounds is called.
            set { submeshes = new List<int[]> { value.ToArray() }; }
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { submeshes[submesh] = indices.ToArray(); }
        public int[] GetIndices(int submesh) { return submeshes[submesh].ToArray(); }

        public void RecalculateBounds()
        {
            var b = new Bounds(vertexArray.Length > 0 ? vertexArray[0] : Vector3.zero, Vector3.zero);
            foreach (var v in vertexArray) b.Encapsulate(v);
            bounds = b;
        }

        /// <summary>Nothing to optimise without a renderer.</summary>
        public void Optimize() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Reading mesh gives back the shared mesh itself. Unity instead gives the filter its own
        /// copy on first read, so here edits through mesh reach every filter that shares it.
        /// </summary>
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        public int sortingOrder;

        bool ownMaterials;

        /// <summary>As in Unity, the first read gives this renderer its own copies, which it uses from then on.</summary>
        public Material[] materials
        {
            get
            {
                if (!ownMaterials) sharedMaterials = sharedMaterials.Select(m => m == null ? null : new Material(m)).ToArray();
                ownMaterials = true;
                return sharedMaterials;
            }
            set { sharedMaterials = value; }
        }
        public Material material { get { return materials.FirstOrDefault(); } set { sharedMaterials = new[] { value }; } }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Color> colours = new Dictionary<string, Color>();

        public Material() { }

        public Material(Material source)
        {
            textures = new Dictionary<string, Texture>(source.textures);
            colours = new Dictionary<string, Color>(source.colours);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public Texture GetTexture(string name) { Texture t; return textures.TryGetValue(name, out t) ? t : null; }
        public void SetColor(string name, Color value) { colours[name] = value; }
        public Color GetColor(string name) { Color c; return colours.TryGetValue(name, out c) ? c : Color.white; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is dropped, while Unity keeps it as the size of the texture's depth
        /// buffer.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }

        /// <summary>Counts the discards; there are no contents to drop.</summary>
        public int discarded { get; private set; }
        public void DiscardContents() { discarded++; }
    }

    public class Camera : Behaviour
    {
        public int pixelWidth = 1280;
        public int pixelHeight = 720;
        public bool orthographic;
        public float orthographicSize = 5;
        public float fieldOfView = 60;
        public Color backgroundColor = Color.black;
        float? fixedAspect;

        /// <summary>Width over height of the pixels, unless set.</summary>
        public float aspect { get { return fixedAspect ?? (float)pixelWidth / pixelHeight; } set { fixedAspect = value; } }

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera"); }
        }
    }

    public static class Graphics
    {
        /// <summary>Each Blit asked for: source, destination (null is the screen).</summary>
        public static readonly List<KeyValuePair<Texture, RenderTexture>> Blits = new List<KeyValuePair<Texture, RenderTexture>>();

        public static void Blit(Texture source, RenderTexture dest) { Blits.Add(new KeyValuePair<Texture, RenderTexture>(source, dest)); }
    }

    public static class Gizmos
    {
        public struct Shape
        {
            public string kind;
            public Vector3 a, b;
            public Color color;
        }

        /// <summary>Each shape asked for: a wire cube's centre and size, or a line's two ends.</summary>
        public static readonly List<Shape> Drawn = new List<Shape>();

        public static Color color = Color.white;

        public static void DrawWireCube(Vector3 center, Vector3 size) { Drawn.Add(new Shape { kind = "WireCube", a = center, b = size, color = color }); }
        public static void DrawLine(Vector3 from, Vector3 to) { Drawn.Add(new Shape { kind = "Line", a = from, b = to, color = color }); }
    }
}
