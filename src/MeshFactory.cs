/*
 * Accumulates triangles into shared vertex, uv and color lists plus one index list per submesh,
 * then packs them into a Unity Mesh. AddTriangles picks texture coordinates and per-vertex alpha,
 * AddTriangleSubdivided splits long triangles, and AddVertex reuses matching vertices. ProduceMesh
 * must come last, and it empties the lists it copies.
 */
using Triangulation;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal class MeshFactory {
    /// <summary>
    /// Longest edge length, in the triangles' own units, above which a triangle is halved.
    /// </summary>
    public float subdivisionThreshold = 3;
    private readonly List<int>[] indices;
    private readonly List<Vector3> vertices = new List<Vector3>();
    private readonly List<Vector2> texCoords = new List<Vector2>();
    private readonly List<Color> colors = new List<Color>();
    /// <summary>
    /// Parallel to vertices, texCoords and colors: the submesh each stored vertex was added for.
    /// </summary>
    private readonly List<int> subMeshIds = new List<int>();

    public MeshFactory(int subMeshes, Transform t) {
        indices = new List<int>[subMeshes];
        for (int i = 0; i < indices.Length; i++) {
            indices[i] = new List<int>();
        }
    }

    private void AddTriangle(int subMesh, Vector3[] tri, Vector2[] tex, Color[] color) {
        int i0 = AddVertex(subMesh, tri[0], tex[0], color[0]);
        int i1 = AddVertex(subMesh, tri[1], tex[1], color[1]);
        int i2 = AddVertex(subMesh, tri[2], tex[2], color[2]);
        indices[subMesh].Add(i0);
        indices[subMesh].Add(i1);
        indices[subMesh].Add(i2);
    }

    /// <summary>
    /// Searches linearly for a vertex already added to the same submesh with equal position, uv and
    /// color, and reuses its index. Otherwise a new vertex is appended to all four lists, so
    /// indices are global across submeshes.
    /// </summary>
    private int AddVertex(int subMesh, Vector3 pos, Vector2 tc, Color color) {
        for (int i = 0; i < subMeshIds.Count; i++) {
            if (subMeshIds[i] != subMesh) continue;
            if (vertices[i] != pos) continue;
            if (texCoords[i] != tc) continue;
            if (colors[i] != color) continue;
            return i;
        }

        int index = subMeshIds.Count;
        vertices.Add(pos);
        texCoords.Add(tc);
        colors.Add(color);
        subMeshIds.Add(subMesh);
        return index;
    }

    private Vector3 Middle(Vector3 a, Vector3 b) {
        return Vector3.Lerp(a, b, 0.5f);
    }

    private Vector2 Middle(Vector2 a, Vector2 b) {
        return Vector2.Lerp(a, b, 0.5f);
    }

    private Color Middle(Color a, Color b) {
        return Color.Lerp(a, b, 0.5f);
    }

    private void AddTriangleSubdivided(int subMesh, Vector3[] tri, Vector2[] tex, Color[] color)
    {
        float d0 = Vector3.Distance(tri[0], tri[1]);
        float d1 = Vector3.Distance(tri[1], tri[2]);
        float d2 = Vector3.Distance(tri[2], tri[0]);
        float maxDist;
        int maxDistIdx;
        if (d0 > d1 && d0 > d2)
        {
            maxDist = d0; maxDistIdx = 0;
        }
        else if (d1 > d2)
        {
            maxDist = d1; maxDistIdx = 1;
        }
        else
        {
            maxDist = d2; maxDistIdx = 2;
        }

        if (maxDist > subdivisionThreshold)
        {
            // Example with threshold 3: if the edge from tri[1] to tri[2] is longest at 8, m is
            // its midpoint, tri1 becomes {tri[0], tri[1], m} and tri2 becomes {tri[0], m, tri[2]}.
            // Each copy replaces one endpoint, so winding is kept, and both recurse until no edge
            // exceeds 3.
            int j = (maxDistIdx + 1) % 3;
            Vector3 m = Middle(tri[maxDistIdx], tri[j]);
            Vector2 t = Middle(tex[maxDistIdx], tex[j]);
            Color c = Middle(color[maxDistIdx], color[j]);
            // The copies leave the caller's arrays untouched, so the shared default color array
            // can be passed in.
            Vector3[] tri1 = tri.ToArray(), tri2 = tri.ToArray();
            Vector2[] tex1 = tex.ToArray(), tex2 = tex.ToArray();
            Color[] color1 = color.ToArray(), color2 = color.ToArray();
            tri1[j] = m;
            tri2[maxDistIdx] = m;
            tex1[j] = t;
            tex2[maxDistIdx] = t;
            color1[j] = c;
            color2[maxDistIdx] = c;
            AddTriangleSubdivided(subMesh, tri1, tex1, color1);
            AddTriangleSubdivided(subMesh, tri2, tex2, color2);
        }
        else
        {
            AddTriangle(subMesh, tri, tex, color);
        }
    }

    public void AddTriangles(int subMesh, IList<Vector3[]> triangleList, Transform t, IList<float[]> triangleAlpha, IList<Vector2[]> triangleFlow) {
        Color[] defColor = new Color[] { new Color(1, 1, 1, 1), new Color(1, 1, 1, 1), new Color(1, 1, 1, 1) };
        for (int i = 0; i < triangleList.Count; i++) {
            // Without flow data, each vertex is moved to world space by t, and its x and y become
            // the uv.
            Vector2[] vTexCoords = (triangleFlow != null) ? triangleFlow[i] : triangleList[i].Select(v => (Vector2) t.TransformPoint(v)).ToArray();
            Color[] vColor = defColor;
            if (triangleAlpha != null) {
                vColor = new Color[] { new Color(1, 1, 1, triangleAlpha[i][0]), new Color(1, 1, 1, triangleAlpha[i][1]), new Color(1, 1, 1, triangleAlpha[i][2]) };
            }
            AddTriangleSubdivided(subMesh, triangleList[i], vTexCoords, vColor);
        }
    }

    public Mesh ProduceMesh(string debugObjectName) {
        Mesh mesh = new Mesh {
            name = "Generated Mesh",
            subMeshCount = indices.Length,
            vertices = vertices.ToArray(),
            uv = texCoords.ToArray(),
            colors = colors.ToArray()
        };
        // The vertex arrays are set above first because each submesh's indices must refer to
        // existing vertices.
        for (int i = 0; i < indices.Length; i++) {
            mesh.SetIndices(indices[i].ToArray(), MeshTopology.Triangles, i);
        }

        mesh.RecalculateBounds();
        mesh.Optimize();

        // The mesh holds its own copies from ToArray, so clearing the lists leaves it intact.
        foreach (List<int> ind in indices) ind.Clear();
        vertices.Clear();
        texCoords.Clear();
        colors.Clear();

        return mesh;
    }
}
