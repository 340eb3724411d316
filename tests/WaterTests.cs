using System.Linq;
using UnityEngine;
using Xunit;

public class WaterTests : Play
{
    readonly Water water;

    public WaterTests()
    {
        var splash = new GameObject("Splash", typeof(ParticleSystem));
        var go = Make("Water", typeof(MeshFilter), typeof(PolygonCollider2D), typeof(Water));
        water = go.GetComponent<Water>();
        // A 2 by 1 size puts the surface at y 0.5 and the edges at x -1 and 1, which the path and
        // surface checks below rely on.
        water.size = new Vector2(2, 1);
        water.splash = splash;
        go.SetActive(true);
        Frames(1);
    }

    float[] Surface()
    {
        var v = water.GetComponent<MeshFilter>().mesh.vertices;
        // Takes every second vertex as a surface point; with 404 vertices this gives 201 heights,
        // so index 100 is the middle and indices 0 and 200 are the edges.
        return Enumerable.Range(0, v.Length / 2 - 1).Select(i => v[i * 2].y).ToArray();
    }

    Collider2D Body(int layer = 0)
    {
        var body = new GameObject("Body", typeof(CircleCollider2D), typeof(Rigidbody2D)) { layer = layer };
        body.GetComponent<Rigidbody2D>().velocity = new Vector2(0, -10);
        body.GetComponent<Rigidbody2D>().mass = 2;
        // Starts at the middle of the surface (x 0, y 0.5), moving down.
        body.transform.position = new Vector3(0, 0.5f, 0);
        return body.GetComponent<Collider2D>();
    }

    [Fact]
    public void SpawningLaysTheColliderPathAndColoursTheMesh()
    {
        var path = water.GetComponent<PolygonCollider2D>().GetPath(0);
        // 21 top points run from x -1 to 1 in 0.1 steps, 21 bottom points run back, and a last
        // point closes the path on the first.
        Assert.Equal(43, path.Length);
        for (int i = 0; i <= 20; i++)
        {
            Assert.True(new Vector2(-1 + i * 0.1f, 0.5f) == path[i]);
            Assert.True(new Vector2(1 - i * 0.1f, -0.5f) == path[21 + i]);
        }
        Assert.Equal(path[0], path[42]);

        var colours = water.GetComponent<MeshFilter>().mesh.colors32;
        Assert.Equal(404, colours.Length);
        Assert.Equal(new byte[] { 255, 0, 0, 255 }, new[] { colours[400].r, colours[400].g, colours[400].b, colours[400].a });
        Assert.Equal(255, colours[1].g);
    }

    [Fact]
    public void ABodyFallingInMakesAWaveAndASplash()
    {
        water.SendMessage("OnTriggerEnter2D", Body());
        // Two systems are expected: the splash template plus one spawned clone.
        Assert.Equal(2, Object.FindObjectsOfType<ParticleSystem>().Length);
        Frames(10);

        var surface = Surface();
        Assert.True(surface[100] < 0.5f);
        Assert.NotEqual(0.5f, surface[90]);
        Assert.Equal(0.5f, surface[0]);
        Assert.Equal(0.5f, surface[200]);

        Frames(55);
        // After 65 frames in all, the clone is expected to be gone, leaving only the template.
        Assert.Single(Object.FindObjectsOfType<ParticleSystem>());
    }

    [Fact]
    public void AnOrientedSplashAwayFromTheOriginFacesThePointOverTheMiddle()
    {
        var go = Make("Far", typeof(MeshFilter), typeof(PolygonCollider2D), typeof(Water));
        var far = go.GetComponent<Water>();
        far.size = new Vector2(4, 1);
        far.splash = water.splash;
        far.orientParticles = true;
        go.transform.position = new Vector3(40, -6, 0);
        go.SetActive(true);
        Frames(1);

        far.SplashWithParticles(1, -0.5f);
        var clone = Object.FindObjectsOfType<ParticleSystem>().Single(p => p.gameObject != water.splash).transform;
        // The target sits 8.5 above and 5 in front of the water's centre in its local space, so
        // the clone's forward axis must match this direction to four decimal places.
        var aim = (go.transform.TransformPoint(new Vector3(0, 8.5f, 5)) - clone.position).normalized;
        Assert.Equal(1f, Vector3.Dot(clone.rotation * Vector3.forward, aim), 4);
    }

    [Fact]
    public void IgnoredLayersAndSplashesOutsideLeaveTheWaterStill()
    {
        // Layer 4 is masked, so both trigger messages with a layer-4 body must leave the surface
        // flat.
        water.ignoreLayers = 1 << 4;
        water.SendMessage("OnTriggerEnter2D", Body(4));
        water.SendMessage("OnTriggerStay2D", Body(4));
        // x 1.5 lies beyond the half-width of 1, so the call is expected to return -1.
        Assert.Equal(-1, water.Splash(1.5f, -1));
        Frames(5);

        Assert.All(Surface(), y => Assert.Equal(0.5f, y));
    }
}
