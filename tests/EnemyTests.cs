/*
 * Drives enemy and hazard components frame by frame against the stub physics. The pieces under
 * test are a wasp hovering over a box of ground on the Terrain layer, its weak point and returning
 * parts, Breakable contacts, the ThreatInfo cooldown and FixedController spin. Contacts are
 * delivered by SendMessage instead of being simulated, and each test reads public fields after a
 * counted number of Frames.
 */
using UnityEngine;
using Xunit;

public class EnemyTests : Play
{
    readonly WaspController wasp;
    readonly Transform target;

    public EnemyTests()
    {
        // A 20 by 1 box centred at y -0.5 puts the ground's top edge at y 0, from x -10 to 10,
        // half a unit below the wasp.
        var ground = new GameObject("Ground", typeof(BoxCollider2D)) { layer = LayerMask.NameToLayer("Terrain") };
        ground.GetComponent<BoxCollider2D>().size = new Vector2(20, 1);
        ground.transform.position = new Vector3(0, -0.5f, 0);
        target = new GameObject("Player").transform;
        var go = Make("Wasp", typeof(Rigidbody2D), typeof(Animator), typeof(WaspController));
        go.transform.position = new Vector3(0, 0.5f, 0);
        wasp = go.GetComponent<WaspController>();
        wasp.raiseForce = 2;
        wasp.approachForce = 1;
        wasp.weapon = go.transform;
        wasp.target = target;
        // The wasp is activated only after its forces, weapon and target are set, so its start-up
        // code sees them.
        go.SetActive(true);
    }

    MobPart Part(string name)
    {
        // Adds an active box-collider MobPart as a child of the wasp at its local origin; maxSpeed
        // 1 and maxRotateSpeed 90 set the pace that the return checks below expect.
        var part = Make(name, typeof(BoxCollider2D), typeof(MobPart)).GetComponent<MobPart>();
        part.maxSpeed = 1;
        part.maxRotateSpeed = 90;
        part.transform.SetParent(wasp.transform, false);
        part.gameObject.SetActive(true);
        return part;
    }

    [Fact]
    public void TheWaspHoversOverTheTerrainAndTurnsToItsTarget()
    {
        target.position = new Vector3(5, 0, 0);
        Frames(1);
        Assert.Equal(1f, wasp.dbg_yForce, 4);
        // The downward line from y 0.5 meets the ground's top edge at the origin. With the target
        // to the right, at x 5, the wasp is flipped and mirrored to localScale.x -1.
        Assert.True(wasp.dbg_hitpos == new Vector3(0, 0, 0));
        Assert.True(wasp.flipped);
        Assert.Equal(-1f, wasp.transform.localScale.x);

        target.position = new Vector3(-5, 0, 0);
        Frames(1);
        Assert.False(wasp.flipped);
        Assert.Equal(1f, wasp.transform.localScale.x);

        // At x 30 there is no ground under the wasp, and the expected force is minus raiseForce,
        // -2.
        wasp.transform.position = new Vector3(30, 0.5f, 0);
        Frames(1);
        Assert.Equal(-2f, wasp.dbg_yForce);
    }

    [Fact]
    public void ABrokenWeakPointStunsTheWaspUntilItsPartsReturn()
    {
        var weak = new GameObject("WeakPoint", typeof(CircleCollider2D), typeof(WeakPoint)).GetComponent<WeakPoint>();
        weak.transform.SetParent(wasp.transform);
        weak.defense = 10;
        wasp.GetComponent<Rigidbody2D>().velocity = new Vector2(3, 0);
        MobPart near = Part("Wing"), far = Part("Sting");
        Frames(1);

        var rock = new GameObject("Rock", typeof(BoxCollider2D)).GetComponent<Collider2D>();
        weak.SendMessage("OnTriggerEnter2D", rock);
        var player = new GameObject("Player", typeof(Rigidbody2D), typeof(CircleCollider2D)).GetComponent<Collider2D>();
        player.GetComponent<Rigidbody2D>().velocity = new Vector2(0, 4);
        weak.SendMessage("OnTriggerEnter2D", player);
        // After the rock, which has no body, and the player's hit, the defense has fallen from 10
        // to 3, still above zero, so the wasp stays whole.
        Assert.Equal(3f, weak.defense);
        Assert.False(wasp.isRagdoll);

        var attacker = Make("Attacker", typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(WaspController));
        attacker.GetComponent<Rigidbody2D>().velocity = new Vector2(0, 4);
        attacker.GetComponent<WaspController>().attackStrength = 2;
        weak.SendMessage("OnTriggerEnter2D", attacker.GetComponent<Collider2D>());
        // The attacking wasp with attackStrength 2 takes the defense to -6. That destroys the weak
        // point, ragdolls the wasp, turns its Animator off and gives the parts bodies.
        Assert.Equal(-6f, weak.defense);
        Assert.True(weak == null);
        Assert.True(wasp.isRagdoll);
        Assert.False(wasp.GetComponent<Animator>().enabled);
        Assert.NotNull(near.GetComponent<Rigidbody2D>());

        near.transform.localPosition = new Vector3(0.1f, 0, 0);
        far.transform.localPosition = new Vector3(0, -1, 0);
        far.transform.localRotation = Quaternion.Euler(0, 0, -45);
        // After 151 frames the parts have lost their bodies and switched their colliders off to
        // return. The near part, 0.1 away, is home ten frames later with its collider back, while
        // the far one is still moving. The ranges fit about 0.2 units up from -1 and 18 degrees
        // back from -45, which is maxSpeed 1 and maxRotateSpeed 90 over ten frames of 0.02 s.
        Frames(151);
        Assert.True(near.GetComponent<Rigidbody2D>() == null);
        Assert.False(near.GetComponent<Collider2D>().enabled);
        Frames(10);
        Assert.True(near.transform.localPosition == Vector3.zero);
        Assert.True(near.GetComponent<Collider2D>().enabled);
        Assert.InRange(far.transform.localPosition.y, -0.8f, -0.7f);
        Assert.InRange(far.transform.localRotation.eulerAngles.z, 333f, 340f);
        Assert.False(wasp.GetComponent<Animator>().enabled);

        // A second break while a part is still on its way back: the Animator waits for that stun's parts only.
        weak = new GameObject("WeakPoint", typeof(CircleCollider2D), typeof(WeakPoint)).GetComponent<WeakPoint>();
        weak.transform.SetParent(wasp.transform);
        weak.SendMessage("OnTriggerEnter2D", attacker.GetComponent<Collider2D>());
        Assert.True(wasp.isRagdoll);
        // 151 frames for the new stun plus 40 more give the far part time to finish its trip
        // before the Animator is back on and the ragdoll ends.
        Frames(151 + 40);
        Assert.True(far.transform.localPosition == Vector3.zero);
        Assert.True(wasp.GetComponent<Animator>().enabled);
        Assert.False(wasp.isRagdoll);
    }

    [Fact]
    public void ABreakableBreaksFromItsThresholdUp()
    {
        var wall = new GameObject("Wall", typeof(Breakable));
        var body = new GameObject("Ball", typeof(Rigidbody2D)).GetComponent<Rigidbody2D>();
        // Both hits have speed 5, from (3, 4). Mass 1 leaves the wall standing and mass 2 breaks
        // it, and the mass-1 crate at speed 10 breaks below, so the results fit breaking on mass
        // times speed somewhere above 5 and at most 10.
        wall.SendMessage("OnCollisionEnter2D", new Collision2D { rigidbody = body, relativeVelocity = new Vector2(3, 4) });
        Assert.True(wall.activeSelf);
        body.mass = 2;
        wall.SendMessage("OnCollisionEnter2D", new Collision2D { rigidbody = body, relativeVelocity = new Vector2(3, 4) });
        Assert.False(wall.activeSelf);

        // Falling onto ground that has no body: its own body takes the impact.
        var crate = new GameObject("Crate", typeof(Rigidbody2D), typeof(Breakable));
        crate.SendMessage("OnCollisionEnter2D", new Collision2D { otherRigidbody = crate.GetComponent<Rigidbody2D>(), relativeVelocity = new Vector2(6, 8) });
        Assert.False(crate.activeSelf);
    }

    [Fact]
    public void ThreatInfoWaitsOutItsCooldown()
    {
        var threat = new GameObject("Threat", typeof(ThreatInfo)).GetComponent<ThreatInfo>();
        threat.attackForce = 1;
        threat.recoveryTime = 1;
        // 49 frames fall short of the one-second recoveryTime and 51 pass it, the same step as the
        // 150-frame preloader wait in FlowTests.
        Frames(49);
        Assert.False(threat.CanAttack);
        Frames(2);
        Assert.True(threat.CanAttack);
        threat.AttackSuccess();
        Assert.False(threat.CanAttack);
        // Even with the cooldown passed, an attackForce of 0 keeps CanAttack false.
        threat.timeSinceAttack = 1;
        threat.attackForce = 0;
        Assert.False(threat.CanAttack);
    }

    [Fact]
    public void FixedControllerSpinsUpToItsLimitAndStopsOnTrigger()
    {
        var go = new GameObject("Ball", typeof(Rigidbody), typeof(FixedController));
        var controller = go.GetComponent<FixedController>();
        controller.horizontal = 1;
        Frames(10);
        // Ten frames of horizontal 1 give -10 about z, which fits one unit per frame in the
        // negative direction; 20 more frames stop at a magnitude of 20.
        Assert.Equal(-10f, go.GetComponent<Rigidbody>().angularVelocity.z, 3);
        Frames(20);
        Assert.Equal(20f, go.GetComponent<Rigidbody>().angularVelocity.magnitude, 3);
        // OnTriggerEnter is sent with no argument and clears the horizontal input.
        go.SendMessage("OnTriggerEnter");
        Assert.Equal(0f, controller.horizontal);
    }
}
