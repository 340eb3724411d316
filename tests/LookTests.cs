/*
 * Checks camera and view components by building objects, stepping frames with the Play helpers and
 * comparing exact positions, rotations, material values and recorded blits. Follower and Limit
 * build the 2D follow camera and its tagged bounding boxes. With a factor of 0.5, one frame takes
 * a camera halfway to its target. BehaviourTests checks the components that forward animator
 * states, method calls and trigger messages.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LookTests : Play
{
    /// <summary>
    /// The camera is built inactive through Make, so Factor, LimitsTag and Target are set before it
    /// wakes. The orthographic camera has a half height of 2 and an aspect of 2, so it sees 8 by 4.
    /// The perspective one has a 90 degree field of view and stands 10 units back.
    /// </summary>
    static Camera Follower(bool orthographic, string limitsTag)
    {
        var go = Make("Camera", typeof(Camera), typeof(Follow2D));
        go.transform.position = new Vector3(0, 0, -10);
        var camera = go.GetComponent<Camera>();
        camera.orthographic = orthographic;
        camera.orthographicSize = 2;
        camera.fieldOfView = 90;
        camera.aspect = orthographic ? 2 : 1;
        var follow = go.GetComponent<Follow2D>();
        follow.Factor = 0.5f;
        follow.LimitsTag = limitsTag;
        follow.Target = new GameObject("Player");
        follow.Target.transform.position = new Vector3(100, 100, 0);
        go.SetActive(true);
        return camera;
    }

    static void Limit(Vector3 at, Vector2 size)
    {
        // Each box is tagged Limits, which is the tag Follower is given.
        var limit = new GameObject("Limit", typeof(BoxCollider2D)) { tag = "Limits" };
        limit.GetComponent<BoxCollider2D>().size = size;
        limit.transform.position = at;
    }

    [Fact]
    public void Follow2DSmoothsTowardsItsTarget()
    {
        var camera = Follower(true, null);
        Frames(1);
        Assert.True(camera.transform.position == new Vector3(50, 50, -10));
    }

    [Fact]
    public void Follow2DStaysInTheNearestLimitBox()
    {
        // The target at (100,100) would put the camera halfway, at (50,50). But the 8 by 4 view
        // must stay inside the 20 by 10 box at the origin, so the centre is held to (10-2... see
        // trace: (10-4, 5-2) = (6,3).
        Limit(new Vector3(-100, 0, 0), new Vector2(20, 10));
        Limit(Vector3.zero, new Vector2(20, 10));
        var ortho = Follower(true, "Limits");
        Frames(1);
        Assert.True(ortho.transform.position == new Vector3(6, 3, -10));
        // No gizmo is recorded until OnDrawGizmos is sent. The first one's b vector then matches
        // the 8 by 4 view.
        Assert.True(Gizmos.Drawn.Count == 0);
        ortho.SendMessage("OnDrawGizmos");
        Assert.True(Gizmos.Drawn[0].b == new Vector3(8, 4, 0));

        // With a 90 degree view at distance 10 and aspect 1, the half view is 10 each way. The
        // box's half size is 50, so the halfway point (50,50) is held to 50-10 = 40 on both axes.
        Limit(Vector3.zero, new Vector2(100, 100));
        var perspective = Follower(false, "Limits");
        Frames(1);
        Assert.True(perspective.transform.position == new Vector3(40, 40, -10));
    }

    [Fact]
    public void CamerasFollowLookAndCopyEachOther()
    {
        // With the target at (10,0,0), Follow3D at factor 0.5 moves from the origin to (5,0,0),
        // and LookAt turns forward to +x. SanitizeCamera copies the field of view and orthographic
        // size from sane. With SanitizeAspectRatio off, the expected aspect is 1280/720, not
        // sane's 1.5.
        var target = new GameObject("Target").transform;
        target.position = new Vector3(10, 0, 0);
        var follow = new GameObject("Follow", typeof(Follow3D)).GetComponent<Follow3D>();
        follow.Factor = 0.5f;
        follow.Target = target.gameObject;
        var look = new GameObject("Look", typeof(LookAt)).GetComponent<LookAt>();
        look.Target = target;
        look.UpVector = Vector3.up;
        var sane = new GameObject("Sane", typeof(Camera)).GetComponent<Camera>();
        sane.fieldOfView = 30;
        sane.orthographicSize = 7;
        sane.aspect = 1.5f;
        var copy = new GameObject("Copy", typeof(Camera), typeof(SanitizeCamera));
        copy.GetComponent<SanitizeCamera>().saneCamera = sane;
        copy.GetComponent<SanitizeCamera>().SanitizeAspectRatio = false;
        Frames(1);

        Assert.True(follow.transform.position == new Vector3(5, 0, 0));
        Assert.True(look.transform.rotation * Vector3.forward == new Vector3(1, 0, 0));
        var camera = copy.GetComponent<Camera>();
        Assert.Equal(new[] { 30f, 7f, 1280f / 720 }, new[] { camera.fieldOfView, camera.orthographicSize, camera.aspect });
    }

    [Fact]
    public void ParallaxMovesByItsScaleOfTheMainCamera()
    {
        // The camera moves between the two frames. The layer's y scale is 0, so only its x
        // position is expected to change.
        var camera = new GameObject("Main", typeof(Camera)) { tag = "MainCamera" };
        var layer = new GameObject("Hills", typeof(FakeParallax));
        layer.transform.position = new Vector3(1, 1, 0);
        layer.GetComponent<FakeParallax>().ParallaxScale = new Vector2(0.5f, 0);
        Frames(1);
        camera.transform.position = new Vector3(4, 2, -10);
        Frames(1);
        Assert.True(layer.transform.position == new Vector3(2.5f, 1, 0));
    }

    [Fact]
    public void PostEffectsAndOutputModeReachTheMaterials()
    {
        // DrawPost blits ColorSource only while it is enabled, so two OnPostRender messages record
        // a single blit of source to a null target, and source is discarded once. OutputMode is
        // expected to put source into _LightInfo and the camera's background colour into _FogColor
        // on a material shared by a mesh renderer and a sprite renderer.
        var source = new RenderTexture(64, 64, 0);
        var post = new GameObject("Camera", typeof(Camera), typeof(DrawPost), typeof(OutputMode));
        post.GetComponent<Camera>().backgroundColor = Color.blue;
        post.GetComponent<DrawPost>().ColorSource = source;
        post.GetComponent<OutputMode>().lightSource = source;
        var shared = new Material();
        new GameObject("A", typeof(MeshRenderer)).GetComponent<Renderer>().sharedMaterials = new[] { shared };
        new GameObject("B", typeof(SpriteRenderer)).GetComponent<Renderer>().sharedMaterials = new[] { shared };
        Frames(1);
        Assert.Same(source, shared.GetTexture("_LightInfo"));
        Assert.Equal(Color.blue, shared.GetColor("_FogColor"));

        post.SendMessage("OnPostRender");
        post.GetComponent<DrawPost>().enabled = false;
        post.SendMessage("OnPostRender");
        Assert.Single(Graphics.Blits);
        Assert.Same(source, Graphics.Blits[0].Key);
        Assert.Null(Graphics.Blits[0].Value);
        Assert.Equal(1, source.discarded);
    }

    [Fact]
    public void TouchDependantHidesOnDevicesWithoutTouchAndFadeOutPlays()
    {
        // The host reports no touch support, so TouchDependant is expected to deactivate its
        // object on the first frame. FadeOut plays the named animation on the assigned animator.
        var touch = new GameObject("Stick", typeof(TouchDependant));
        var fade = new GameObject("Fade", typeof(Animator), typeof(StartFadeOut)).GetComponent<StartFadeOut>();
        fade.animator = fade.GetComponent<Animator>();
        fade.animationName = "FadeOut";
        Frames(1);
        Assert.False(touch.activeSelf);
        fade.FadeOut();
        Assert.Equal("FadeOut", fade.animator.playing);
    }
}

public class BehaviourTests : Play
{
    [Fact]
    public void PerformActionForwardsEachStateMessage()
    {
        // OnStateUpdate adds nothing. Only enter and exit reach the listeners, each carrying its
        // layer.
        var action = ScriptableObject.CreateInstance<PerformAction>();
        var calls = new List<string>();
        action.onStateEnter.AddListener((a, s, l) => calls.Add("enter " + l));
        action.onStateExit.AddListener((a, s, l) => calls.Add("exit " + l));
        action.OnStateEnter(null, new AnimatorStateInfo(), 1);
        action.OnStateUpdate(null, new AnimatorStateInfo(), 1);
        action.OnStateExit(null, new AnimatorStateInfo(), 2);
        Assert.Equal(new[] { "enter 1", "exit 2" }, calls);
    }

    [Fact]
    public void CallMethodOnObjectByNameCallsTheTaggedObjectsComponent()
    {
        Controller();
        // The component finds the object tagged GameController, takes its component named
        // GameController and calls Pause with true. A time scale of 0 confirms the call.
        var call = ScriptableObject.CreateInstance<CallMethodOnObjectByName>();
        call.ObjectTag = "GameController";
        call.ComponentTypeName = "GameController";
        call.MethodName = "Pause";
        call.MethodArgs = new object[] { true };
        call.OnStateEnter(null, new AnimatorStateInfo(), 0);
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void TriggerEventsForwardEnterAndExit()
    {
        // Trigger messages are forwarded with the other collider, in the order they arrive.
        var go = new GameObject("Zone", typeof(TriggerEvents));
        var events = go.GetComponent<TriggerEvents>();
        var seen = new List<string>();
        events.onTriggerEnter2D.AddListener(c => seen.Add("enter " + c.name));
        events.onTriggerExit2D.AddListener(c => seen.Add("exit " + c.name));
        var other = new GameObject("Player", typeof(CircleCollider2D)).GetComponent<Collider2D>();
        go.SendMessage("OnTriggerEnter2D", other);
        go.SendMessage("OnTriggerExit2D", other);
        Assert.Equal(new[] { "enter Player", "exit Player" }, seen);
    }
}
