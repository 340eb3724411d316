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

    static PolygonTerrain Terrain(params Vector2[] points)
    {
        var go = Make("Ground", typeof(PolygonTerrain));
        var terrain = go.GetComponent<PolygonTerrain>();
        foreach (var p in points) terrain.Polygon.AppendVertex(p);
        go.SetActive(true);
        return terrain;
    }

    [Fact]
    public void MeshFillsThePolygonAndStripsFollowTheTopEdges()
    {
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
    public void TriangulatesAConcavePolygonInEitherWinding()
    {
        foreach (var points in new[] { Notched, Notched.Reverse().ToArray() })
        {
            var triangles = Triangulation2D.Triangulate(new Polygon(points.Concat(new[] { points[0] })));
            Assert.Equal(3, triangles.Count);
            Assert.Equal(6f, triangles.Sum(t => Area(t[0], t[1], t[2])), 3);
        }
    }

    [Fact]
    public void APolygonThatCannotBeTriangulatedIsWarnedOnce()
    {
        var terrain = Terrain(new Vector2(0, 0), new Vector2(1, 0), new Vector2(2, 0), new Vector2(3, 0));
        Frames(2);

        Assert.Null(terrain.GetComponent<MeshFilter>().sharedMesh);
        Assert.Equal(new[] { "Warning: The triangulator failed to generate a mesh: Improperly formed polygon" }, Logged);
    }
}
