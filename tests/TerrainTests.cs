/*
 * Checks PolygonTerrain and the Triangulation2D triangulator. Terrains are built inactive from a
 * vertex list, a frame is run, and the mesh is measured by summing triangle areas with Area and by
 * checking where strip vertices lie. Submesh 0 holds the fill triangles and submesh 1 the strips
 * along up-facing edges. Other tests cover a polygon that cannot be filled, vertex edits, collider
 * export and import, centroid moves, copying, and the default triangle in the editor.
 */
using System;
using System.Linq;
using Triangulation;
using UnityEngine;
using Xunit;

public class TerrainTests : Play
{
    // Clockwise, with a V notch in the top: area 4 x 2 less the notch's 2.
    static readonly Vector2[] Notched = {
        new Vector2(-2, -1), new Vector2(-2, 1), new Vector2(0, 0), new Vector2(2, 1), new Vector2(2, -1) };

    /// <summary>
    /// Vertices are appended while the object is inactive, so the polygon is complete before the
    /// component wakes.
    /// </summary>
    static PolygonTerrain Terrain(params Vector2[] points)
    {
        var go = Make("Ground", typeof(PolygonTerrain), typeof(PolygonCollider2D));
        var terrain = go.GetComponent<PolygonTerrain>();
        foreach (var p in points) terrain.Polygon.AppendVertex(p);
        go.SetActive(true);
        return terrain;
    }

    [Fact]
    public void MeshFillsThePolygonAndStripsFollowTheTopEdges()
    {
        // The fill must add up to the area of 6. Each strip vertex must lie within 0.25 below the
        // top edge, whose height at x is |x|/2: 0 at the notch and 1 at the corners.
        var terrain = Terrain(Notched);
        Frames(1);

        var mesh = terrain.GetComponent<MeshFilter>().sharedMesh;
        var v = mesh.vertices;
        Assert.Equal(2, mesh.subMeshCount);
        var fill = mesh.GetIndices(0);
        var area = 0f;
        for (int i = 0; i < fill.Length; i += 3) area += Area(v[fill[i]], v[fill[i + 1]], v[fill[i + 2]]);
        Assert.Equal(6f, area, 3);

        var strip = mesh.GetIndices(1);
        Assert.NotEmpty(strip);
        foreach (var p in strip.Select(i => v[i]))
        {
            var top = Math.Abs(p.x) / 2;
            Assert.InRange(p.x, -2.001f, 2.001f);
            Assert.InRange(p.y, top - 0.25f - 0.001f, top + 0.001f);
        }
    }

    [Fact]
    public void EachUpFacingRunGetsItsStripOnce()
    {
        // Steps with three separate up-facing runs: four top edges, two strip triangles each.
        var terrain = Terrain(new Vector2(0.5f, 0), new Vector2(0, 3), new Vector2(2, 3), new Vector2(2, 4.5f),
            new Vector2(4, 4.5f), new Vector2(4, 2), new Vector2(5.5f, 2), new Vector2(6.5f, 3.5f), new Vector2(6.5f, 0));
        Frames(1);

        var mesh = terrain.GetComponent<MeshFilter>().sharedMesh;
        var strip = mesh.GetIndices(1).Select(i => mesh.vertices[i]).ToArray();
        var triangles = Enumerable.Range(0, strip.Length / 3).Select(t => string.Join(" ", strip.Skip(t * 3).Take(3))).ToList();
        // Eight triangles that are all distinct mean no up-facing run had its strip built twice.
        Assert.Equal(8, triangles.Count);
        Assert.Equal(8, triangles.Distinct().Count());
    }

    [Fact]
    public void TriangulatesAConcavePolygonInEitherWinding()
    {
        foreach (var points in new[] { Notched, Notched.Reverse().ToArray() })
        {
            // The first point is repeated at the end to close the polygon. Five distinct points
            // give 3 triangles in either winding, and they add up to the area of 6.
            var triangles = Triangulation2D.Triangulate(new Polygon(points.Concat(new[] { points[0] })));
            Assert.Equal(3, triangles.Count);
            Assert.Equal(6f, triangles.Sum(t => Area(t[0], t[1], t[2])), 3);
        }

        // The best-shaped ear is the last vertex, whose third corner is the first point.
        var first = Triangulation2D.Triangulate(new Polygon(new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(5, 1), new Vector2(6, 0) }))[0];
        Assert.Equal(new[] { new Vector2(5, 1), new Vector2(6, 0), new Vector2(0, 0) }, first);
    }

    [Fact]
    public void APolygonThatCannotBeTriangulatedIsWarnedOnce()
    {
        // Four collinear points enclose no area. Two frames run, yet the warning is logged only
        // once and no mesh is assigned.
        var terrain = Terrain(new Vector2(0, 0), new Vector2(1, 0), new Vector2(2, 0), new Vector2(3, 0));
        Frames(2);

        Assert.Null(terrain.GetComponent<MeshFilter>().sharedMesh);
        Assert.Equal(new[] { "Warning: The triangulator failed to generate a mesh: Improperly formed polygon" }, Logged);
    }

    [Fact]
    public void EditsRebuildTheMeshAndReachTheCollider()
    {
        var terrain = Terrain(new Vector2(-1, -1), new Vector2(-1, 1), new Vector2(1, 1), new Vector2(1, -1));
        terrain.AutoExportToCollider = true;
        Frames(1);
        // A second frame with no edits keeps the same mesh. After the edits the old mesh is
        // destroyed, so it compares equal to null.
        var first = terrain.GetComponent<MeshFilter>().sharedMesh;
        Frames(1);
        Assert.Same(first, terrain.GetComponent<MeshFilter>().sharedMesh);

        // The insert gives (-1,-1),(-1,1),(0,2),(1,1),(1,-1), and the first point then moves to
        // (-2,-1). The vertex appended at index 5 is removed again, so the collider receives the
        // five points below through AutoExportToCollider.
        terrain.Polygon.InsertVertex(2, new Vector2(0, 2));
        terrain.Polygon.SetVertexPosition(0, new Vector2(-2, -1));
        terrain.Polygon.AppendVertex(new Vector2(0, -2));
        terrain.Polygon.RemoveVertex(5);
        Frames(1);
        Assert.True(first == null);
        var path = terrain.GetComponent<PolygonCollider2D>().GetPath(0);
        Assert.Equal(new[] { new Vector2(-2, -1), new Vector2(-1, 1), new Vector2(0, 2), new Vector2(1, 1), new Vector2(1, -1) }, path);

        // Two displacements give three submeshes. Vertex 1's single offset is padded to two
        // entries with 1, and ResetOffsets(2) sets both to 1.
        terrain.Displacements = new[] { new PolygonTerrain.Displacement(0, -0.25f, 0), new PolygonTerrain.Displacement(0.1f, -0.1f, 0) };
        terrain.Polygon.Vertices[1].DisplacementOffsets = new[] { 0.5f };
        Frames(1);
        Assert.Equal(3, terrain.GetComponent<MeshFilter>().sharedMesh.subMeshCount);
        Assert.Equal(new[] { 0.5f, 1f }, terrain.Polygon.Vertices[1].DisplacementOffsets);
        terrain.Polygon.ResetOffsets(2);
        Assert.Equal(new[] { 1f, 1f }, terrain.Polygon.Vertices[1].DisplacementOffsets);

        // The five points average to (-0.2,0.4), so moving them leaves vertex 0 at (-2,-1) minus
        // that, which is (-1.8,-1.4).
        terrain.Polygon.MoveToCentroid();
        Assert.True(new Vector2(-1.8f, -1.4f) == terrain.Polygon.Vertices[0].Position);

        // After CopyFrom, the copy has five vertices and the source's displacements. Moving a
        // vertex in the copy does not move the source's vertex.
        var copy = Terrain();
        copy.CopyFrom(terrain, true);
        copy.Polygon.SetVertexPosition(0, Vector2.zero);
        Assert.Equal(5, copy.Polygon.VertexCount);
        Assert.True(terrain.Polygon.Vertices[0].Position != Vector2.zero);
        Assert.Equal(0.1f, copy.Displacements[1].S);

        // Importing the path, then the same path reversed, is expected to give the original order
        // both times. Exporting writes that order back.
        copy.Polygon.ImportFromCollider(terrain.GetComponent<PolygonCollider2D>());
        Assert.Equal(path, copy.Polygon.Vertices.Select(v => v.Position));
        copy.GetComponent<PolygonCollider2D>().SetPath(0, path.Reverse().ToArray());
        copy.Polygon.ImportFromCollider(copy.GetComponent<PolygonCollider2D>());
        Assert.Equal(path, copy.Polygon.Vertices.Select(v => v.Position));
        copy.Polygon.ExportToCollider(copy.GetComponent<PolygonCollider2D>());
        Assert.Equal(path, copy.GetComponent<PolygonCollider2D>().GetPath(0));
    }

    [Fact]
    public void InTheEditorAMissingPolygonBecomesTheDefaultTriangle()
    {
        // An empty terrain has three vertices after a frame. With the editor flags set and the
        // polygon cleared, the next frame rebuilds the default triangle with a fill of one
        // triangle.
        var terrain = Terrain();
        Frames(1);
        Assert.Equal(3, terrain.Polygon.VertexCount);
        Application.isEditor = true;
        Application.isPlaying = false;
        terrain.Polygon = null;
        Frames(1);
        Assert.Equal(new[] { new Vector2(0, 1), new Vector2(1, -1), new Vector2(-1, -1) }, terrain.Polygon.Vertices.Select(v => v.Position));
        Assert.Equal(1, terrain.GetComponent<MeshFilter>().sharedMesh.GetIndices(0).Length / 3);
    }
}
