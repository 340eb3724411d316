/*
 * Plays the host's part, as Unity would: gives the build's scene list, builds each scene's objects
 * when the game loads it (with the fields a designer would set), steps frames, and plays the
 * player's keys, pad and physics contacts. Each step prints what the scripts report.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XInput;

/// <summary>
/// Static fields hold the objects Build makes for the scene being loaded, so Main can drive and
/// read them later; each load that reaches Build sets them again to the new scene's objects.
/// </summary>
static class Program
{
    /// <summary>
    /// Layer masks below are built as 1 &lt;&lt; PlayerLayer, which for layer 0 gives the mask 1.
    /// </summary>
    const int PlayerLayer = 0;

    static GameController controller;
    static Button startButton, menuButton, resumeButton, toMenuButton;
    static Text stats;
    static GameObject player;
    static Water water;
    static PolygonCollider2D groundCollider;
    static WaspController wasp;
    static WeakPoint weakPoint;
    static PieceOfLight openPiece, secretPiece;
    static RevealSecret secret;
    static ReverseSecret levelEnd;

    /// <summary>
    /// Main returns exit code 0 only when Application.Quit has been called by the end, and 1
    /// otherwise; a RunUntil that times out ends it with an exception instead.
    /// </summary>
    static int Main()
    {
        // The order gives each scene its build index: Preloader 0, MainMenu 1, Level1 2.
        Host.Scenes = new[] { "Preloader", "MainMenu", "Level1" };
        Host.SceneBuilder = Build;
        // Load builds the Preloader scene at once through Build, before any frame is stepped.
        Host.Load(0);
        Say("Preloader loaded");

        // 200 frames of 0.02 s give the Preloader at most 4 s of unscaled time to load the menu.
        RunUntil(() => Application.loadedLevelName == "MainMenu", 200);
        Say("after " + Time.time.ToString("0.00") + " s the Preloader loaded " + Application.loadedLevelName);

        // Press reports on pad 0, so a pad is plugged in at that index first.
        Driver.PlugIn(0);
        Press(GamePadButtons.A);
        Say("pad A on the selected Start button: loaded level " + Application.loadedLevel + ", " + Application.loadedLevelName);

        // Five frames let the level's Start calls and first updates run before anything is read.
        Frames(5);
        var mesh = groundCollider.GetComponent<MeshFilter>().sharedMesh;
        // Each triangle takes three indices, so, for example, 12 indices count as 4 triangles.
        Say(controller.TotalPieces + " pieces registered; ground mesh of " + mesh.GetIndices(0).Length / 3 + " fill and "
            + mesh.GetIndices(1).Length / 3 + " strip triangles, its collider of " + groundCollider.GetPath(0).Length + " points");
        Say("wasp: vertical force " + wasp.dbg_yForce.ToString("0.00") + " from the ground at " + wasp.dbg_hitpos
            + ", facing the player on its left (flipped " + wasp.flipped + ")");

        Contact(openPiece.gameObject);
        // The loop relies on a destroyed piece comparing equal to null.
        RunUntil(() => openPiece == null, 200);
        Say("first piece collected: " + controller.GotPieces + " / " + controller.TotalPieces);
        // Contact sends the message whatever the positions are, so the player is moved inside the
        // secret first to keep the scene consistent.
        MoveTo(secret.transform.position);
        Contact(secret.gameObject);
        Frames(30);
        Say("the secret fades while the player is inside: alpha " + secret.currentAlpha.ToString("0.00"));
        Contact(secretPiece.gameObject);
        RunUntil(() => secretPiece == null, 200);
        // The exit message is named here because Contact sends the enter message by default.
        Contact(secret.gameObject, "OnTriggerExit2D");
        Frames(10);
        Say("both pieces collected; StatDisplay shows:\n" + stats.text.TrimEnd());

        MoveTo(water.transform.position + new Vector3(0, 0.5f, 0));
        // The position and the downward velocity of 10 are set before Contact, so they are in
        // place when the water gets the message.
        player.GetComponent<Rigidbody2D>().velocity = new Vector2(0, -10);
        Contact(water.gameObject);
        Say("dropped into the water: " + UnityEngine.Object.FindObjectsOfType<ParticleSystem>().Length + " particle systems (the splash clone)");
        Frames(10);
        var columns = water.GetComponent<MeshFilter>().mesh.vertices;
        // Drops the last two vertices, keeps the even-indexed ones of the rest and takes their
        // lowest y; with ten vertices that is v0, v2, v4 and v6.
        var surface = columns.Take(columns.Length - 2).Where((v, i) => i % 2 == 0).Min(v => v.y);
        Say("the surface under the player fell from 1.000 to " + surface.ToString("0.000"));
        Frames(70);
        Say("the splash is gone: " + UnityEngine.Object.FindObjectsOfType<ParticleSystem>().Length + " particle system left");

        MoveTo(wasp.transform.position);
        player.GetComponent<Rigidbody2D>().velocity = new Vector2(6, 0);
        while (weakPoint != null) Contact(weakPoint.gameObject);
        Say("weak point broken: wasp stunned " + wasp.isRagdoll + ", Animator enabled " + wasp.GetComponent<Animator>().enabled);
        foreach (var part in wasp.GetComponentsInChildren<MobPart>())
            part.transform.localPosition += new Vector3(0, -1, 0);
        Say("its parts fell with their new bodies: " + wasp.GetComponentsInChildren<MobPart>().Count(p => p.GetComponent<Rigidbody2D>() != null) + " of 2");
        // 400 frames give the parts up to 8 s to return.
        RunUntil(() => wasp.GetComponent<Animator>().enabled, 400);
        Say("after " + Time.timeSinceLevelLoad.ToString("0.00") + " s in the level the parts are back and the Animator resumes");

        // The key counts as down only during the next frame, because Frame clears the pressed keys
        // at its end.
        Host.PressKey(KeyCode.Escape);
        Frames(1);
        Say("Escape: time scale " + Time.timeScale + ", selected " + EventSystem.current.currentSelectedGameObject.name);
        Press(GamePadButtons.B);
        Say("pad B: time scale " + Time.timeScale);

        MoveTo(levelEnd.transform.position);
        Contact(levelEnd.gameObject);
        // PlayTime is read before the 50 frames, so the two values printed below can be compared.
        var finished = controller.PlayTime;
        Frames(50);
        Say("level end entered: the door is solid " + !levelEnd.targetMaterials.GetComponent<Collider2D>().isTrigger
            + ", play time stays at " + controller.PlayTime.ToString("0.00") + " s (was " + finished.ToString("0.00") + ")");

        // The click is invoked directly, not through the pad.
        menuButton.onClick.Invoke();
        Say("menu button: time scale " + Time.timeScale);
        // Down on the pad moves the selection from Resume to Main menu through the navigation
        // links set in BuildLevel.
        Press(GamePadButtons.DPadDown);
        Press(GamePadButtons.A);
        Say("pad down and A on " + toMenuButton.name + ": loaded " + Application.loadedLevelName);

        Press(GamePadButtons.B);
        Say("pad B in the main menu: Application.Quit called " + Application.quitRequested);
        return Application.quitRequested ? 0 : 1;
    }

    static void Say(string message)
    {
        // Unscaled time is printed, so the stamp still advances while the time scale is 0.
        Console.WriteLine("[" + Application.loadedLevelName + " " + Time.unscaledTime.ToString("0.00") + "s] " + message);
    }

    static void Frames(int count)
    {
        // At the time scale of 1, a 0.02 s frame equals the default fixedDeltaTime, so each frame
        // runs one FixedUpdate step; at a scale of 0 it runs none.
        for (int i = 0; i < count; i++) Host.Frame(0.02f);
    }

    static void RunUntil(Func<bool> done, int maxFrames)
    {
        // The check comes before each frame, so a condition that is already true steps no frames,
        // and at most maxFrames frames are stepped.
        for (int i = 0; i < maxFrames && !done(); i++) Host.Frame(0.02f);
        // The condition is checked once more after the last frame, and failing it ends the run
        // with an exception.
        if (!done()) throw new InvalidOperationException("it did not happen in " + maxFrames + " frames");
    }

    /// <summary>The pad presses the buttons for one frame, then lets go.</summary>
    static void Press(GamePadButtons buttons)
    {
        Driver.Report(0, new XInputGamepad { wButtons = (ushort)buttons });
        Frames(1);
        // The empty report and the extra frame leave the pad released between two presses, so each
        // press is a separate frame with the buttons down.
        Driver.Report(0, new XInputGamepad());
        Frames(1);
    }

    static void MoveTo(Vector3 position)
    {
        player.transform.position = position;
        Frames(1);
    }

    /// <summary>The player's collider touches the object; physics is the host's part.</summary>
    static void Contact(GameObject other, string message = "OnTriggerEnter2D")
    {
        // The player's collider is the argument, as the physics engine would pass it to a trigger
        // message.
        other.SendMessage(message, player.GetComponent<Collider2D>());
        Frames(1);
    }

    static GameObject Make(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name);
        // The object starts inactive, as in Unity, so Awake and OnEnable wait until the caller
        // calls SetActive(true); fields set before that are in place when they run.
        go.SetActive(false);
        // With false, the child keeps its local position, rotation and scale as they were.
        if (parent != null) go.transform.SetParent(parent, false);
        foreach (var type in components) go.AddComponent(type);
        return go;
    }

    static Button MakeButton(string name, Transform parent, params Type[] components)
    {
        // Button goes first, ahead of any extra component types.
        var go = Make(name, parent, new[] { typeof(Button) }.Concat(components).ToArray());
        // The button is active itself, but under an inactive parent it stays inactive in the
        // hierarchy until that parent is activated.
        go.SetActive(true);
        return go.GetComponent<Button>();
    }

    /// <summary>
    /// Host calls this for every scene load; the Preloader scene gets a single object, and the
    /// other scenes share the camera, the controller root and the event system.
    /// </summary>
    static void Build(string scene)
    {
        if (scene == "Preloader")
        {
            Make("Preloader", null, typeof(Preloader)).SetActive(true);
            return;
        }

        var cameraObject = Make("Main Camera", null, typeof(Camera));
        // Unity's Camera.main finds the camera by this tag.
        cameraObject.tag = "MainCamera";
        cameraObject.transform.position = new Vector3(0, 0, -10);
        var camera = cameraObject.GetComponent<Camera>();
        camera.orthographic = true;

        var root = Make("GameController", null, typeof(InputManager), typeof(GameController));
        root.tag = "GameController";
        controller = root.GetComponent<GameController>();
        controller.MainCamera = camera;
        controller.ColorTexture = new RenderTexture(256, 256, 24);
        controller.LightTexture = new RenderTexture(256, 256, 0);
        // The event system is a child of the root, so it wakes only when the root is activated,
        // after the root's own components.
        var events = Make("EventSystem", root.transform, typeof(EventSystem), typeof(XInputSource));

        if (scene == "MainMenu")
        {
            startButton = MakeButton("Start", null, typeof(QuitGame));
            startButton.onClick.AddListener(controller.StartNewGame);
            // The Start button starts out selected, so pad A acts on it.
            events.GetComponent<EventSystem>().firstSelectedGameObject = startButton.gameObject;
        }
        else
        {
            // The level is built while the root is still inactive, so the controller's overlays
            // are assigned before its Awake runs.
            BuildLevel(camera);
        }
        // Activation order matters here: the events object is only active itself until the root is
        // activated and wakes its components first, then the camera.
        events.SetActive(true);
        root.SetActive(true);
        cameraObject.SetActive(true);
    }

    static void BuildLevel(Camera camera)
    {
        player = Make("Player", null, typeof(CircleCollider2D), typeof(Rigidbody2D));
        player.layer = PlayerLayer;
        player.transform.position = new Vector3(-8, 1, 0);
        player.SetActive(true);

        var normal = Make("NormalOverlay", null);
        menuButton = MakeButton("Menu", normal.transform, typeof(GameOverlayController));
        menuButton.onClick.AddListener(menuButton.GetComponent<GameOverlayController>().OnMenuButtonClick);
        var statsObject = Make("Stats", normal.transform, typeof(Text), typeof(StatDisplay));
        statsObject.SetActive(true);
        stats = statsObject.GetComponent<Text>();
        normal.SetActive(true);
        var paused = Make("PausedOverlay", null);
        resumeButton = MakeButton("Resume", paused.transform, typeof(CancelMenu));
        // The Main menu button gets no extra component, only the listener added below.
        toMenuButton = MakeButton("Main menu", paused.transform);
        toMenuButton.onClick.AddListener(controller.ReturnToMenu);
        // These explicit links let pad Down on Resume reach Main menu and Up go back.
        resumeButton.navigation.selectOnDown = toMenuButton;
        toMenuButton.navigation.selectOnUp = resumeButton;
        paused.SetActive(true);
        controller.NormalOverlay = normal;
        controller.PausedOverlay = paused;

        // Follow2D is added while the camera object is still inactive, so its target and limits
        // tag are set before it wakes.
        var follow = camera.gameObject.AddComponent<Follow2D>();
        follow.Target = player;
        follow.LimitsTag = "CameraLimits";
        var limits = Make("CameraLimits", null, typeof(BoxCollider2D));
        limits.tag = "CameraLimits";
        limits.GetComponent<BoxCollider2D>().size = new Vector2(40, 20);
        limits.SetActive(true);

        var ground = Make("Ground", null, typeof(PolygonTerrain), typeof(PolygonCollider2D));
        ground.layer = LayerMask.NameToLayer("Terrain");
        groundCollider = ground.GetComponent<PolygonCollider2D>();
        var terrain = ground.GetComponent<PolygonTerrain>();
        terrain.AutoExportToCollider = true;
        // Traced in order, the outline runs from (-12,-4) up to (-12,0), right to (-4,0), down to
        // a pit floor from (-2,-3) to (2,-3), up to (4,0), right to (12,0) and down to (12,-4).
        foreach (var p in new[] { new Vector2(-12, -4), new Vector2(-12, 0), new Vector2(-4, 0), new Vector2(-2, -3),
                                  new Vector2(2, -3), new Vector2(4, 0), new Vector2(12, 0), new Vector2(12, -4) })
            terrain.Polygon.AppendVertex(p);
        ground.SetActive(true);

        var splash = Make("Splash", null, typeof(ParticleSystem));
        splash.SetActive(true);
        var pool = Make("Water", null, typeof(MeshFilter), typeof(MeshRenderer), typeof(PolygonCollider2D), typeof(Water));
        // The pool is placed at (0,-2), within the pit whose floor spans x -2 to 2 at y -3.
        pool.transform.position = new Vector3(0, -2, 0);
        // As a trigger, the pool receives the enter message that Main sends.
        pool.GetComponent<Collider2D>().isTrigger = true;
        water = pool.GetComponent<Water>();
        water.size = new Vector2(4, 2);
        water.splash = splash;
        pool.SetActive(true);

        var waspObject = Make("Wasp", null, typeof(Rigidbody2D), typeof(Animator), typeof(WaspController));
        waspObject.transform.position = new Vector3(6, 0.5f, 0);
        wasp = waspObject.GetComponent<WaspController>();
        wasp.raiseForce = 2;
        wasp.approachForce = 1;
        wasp.target = player.transform;
        foreach (var name in new[] { "Wing", "Sting" })
        {
            var part = Make(name, waspObject.transform, typeof(BoxCollider2D), typeof(MobPart));
            part.GetComponent<MobPart>().maxSpeed = 2;
            part.GetComponent<MobPart>().maxRotateSpeed = 90;
            part.SetActive(true);
            // The loop assigns weapon on each pass, so it ends as the Sting.
            wasp.weapon = part.transform;
        }
        var weak = Make("WeakPoint", waspObject.transform, typeof(CircleCollider2D), typeof(WeakPoint));
        weakPoint = weak.GetComponent<WeakPoint>();
        weakPoint.defense = 10;
        weak.SetActive(true);
        waspObject.SetActive(true);

        // The open piece has no cover; the second piece is covered by the secret and sits half a
        // unit above it, at (-10, 2.5).
        openPiece = Piece(new Vector3(-6, 1, 0), null);
        var secretObject = Make("Secret", null, typeof(MeshRenderer), typeof(BoxCollider2D), typeof(RevealSecret));
        secretObject.transform.position = new Vector3(-10, 2, 0);
        secretObject.GetComponent<Renderer>().materials = new[] { new Material() };
        secret = secretObject.GetComponent<RevealSecret>();
        secret.detectLayers = 1 << PlayerLayer;
        secretObject.SetActive(true);
        secretPiece = Piece(new Vector3(-10, 2.5f, 0), secret);

        var door = Make("Door", null, typeof(MeshRenderer), typeof(BoxCollider2D));
        door.GetComponent<Renderer>().materials = new[] { new Material() };
        // The door starts as a trigger; Main later reads isTrigger to see whether it has become
        // solid.
        door.GetComponent<Collider2D>().isTrigger = true;
        door.SetActive(true);
        var end = Make("LevelEnd", null, typeof(BoxCollider2D), typeof(ReverseSecret));
        end.transform.position = new Vector3(11, 1, 0);
        levelEnd = end.GetComponent<ReverseSecret>();
        levelEnd.targetMaterials = door.GetComponent<Renderer>();
        levelEnd.detectLayers = 1 << PlayerLayer;
        end.SetActive(true);
    }

    static PieceOfLight Piece(Vector3 position, RevealSecret cover)
    {
        var go = Make("Piece", null, typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(PieceOfLight));
        go.transform.position = position;
        var glow = Make("Glow", go.transform, typeof(SpriteRenderer));
        // The Glow child is activated before its parent, so it wakes together with the piece.
        glow.SetActive(true);
        var piece = go.GetComponent<PieceOfLight>();
        piece.acceleration = 20;
        piece.SecretCover = cover;
        go.SetActive(true);
        return piece;
    }
}
