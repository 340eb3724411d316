/*
 * Exercises collectible pieces, secret covers that fade, the stats text and the level end, each
 * against a GameController built in the constructor. Piece builds a piece inactive with an
 * acceleration of 10 and an optional cover, and Player builds a circle collider on a chosen layer.
 * Triggers are fed in with SendMessage, and each frame is 0.02 s, so 50 frames make one second of
 * play time. DetectContactTests checks that contacts are counted per layer.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PieceTests : Play
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own controller, built after
    /// the base reset.
    /// </summary>
    readonly GameController controller;

    public PieceTests()
    {
        controller = Controller();
    }

    static PieceOfLight Piece(Vector3 at, RevealSecret cover = null)
    {
        var piece = Make("Piece", typeof(SpriteRenderer), typeof(PieceOfLight)).GetComponent<PieceOfLight>();
        piece.transform.position = at;
        piece.acceleration = 10;
        piece.SecretCover = cover;
        piece.gameObject.SetActive(true);
        return piece;
    }

    static Collider2D Player(int layer = 0)
    {
        return new GameObject("Player", typeof(CircleCollider2D)) { layer = layer }.GetComponent<Collider2D>();
    }

    [Fact]
    public void APieceIsDrawnToThePlayerAndCollected()
    {
        var piece = Piece(new Vector3(2, 0, 0));
        var changes = new List<string>();
        controller.PiecesChanged += (got, total) => changes.Add(got + "/" + total);
        Frames(1);
        Assert.Equal(1, controller.TotalPieces);

        // A wall collider does not start the pull, so five frames later the piece has not moved.
        piece.SendMessage("OnTriggerEnter2D", new GameObject("Wall", typeof(BoxCollider2D)).GetComponent<Collider2D>());
        Frames(5);
        Assert.Equal(new Vector3(2, 0, 0), piece.transform.position);

        // A player on layer 0 starts the pull. After ten frames the piece has moved towards x=0,
        // and within thirty more it is destroyed, counted once and reported as 1/1.
        piece.SendMessage("OnTriggerEnter2D", Player());
        Frames(10);
        Assert.True(piece.transform.position.x < 2);
        Frames(30);
        // The == operator is used because UnityEngine.Object makes a destroyed object compare
        // equal to null.
        Assert.True(piece == null);
        Assert.Equal(1, controller.GotPieces);
        Assert.Equal(new[] { "1/1" }, changes);
    }

    [Fact]
    public void StatDisplayShowsFpsPlayTimeAndPiecesAndPlayTimeStopsAtTheEnd()
    {
        Piece(Vector3.zero);
        // 100 frames of 0.02 s give 50 FPS and a play time of about 2 seconds. Once FinishLevel is
        // called, play time stays at 2 seconds through 100 more frames.
        var text = new GameObject("Stats", typeof(Text), typeof(StatDisplay)).GetComponent<Text>();
        Frames(100);
        Assert.Matches(@"^FPS: 50\.00\r?\nPlay time: 00:0[12]\.\d\r?\nPieces Acquired: 0 / 1\r?\n$", text.text);

        controller.FinishLevel();
        Frames(100);
        Assert.Equal(2f, controller.PlayTime, 3);
        Assert.Contains("Play time: 00:02.0", text.text);
    }

    [Fact]
    public void ASecretFadesWhileTheDetectedLayerIsInsideAndItsPieceFadesIn()
    {
        var material = new Material();
        var secret = Make("Secret", typeof(MeshRenderer), typeof(RevealSecret)).GetComponent<RevealSecret>();
        secret.GetComponent<Renderer>().materials = new[] { material };
        // Only layer 0 is detected, so the collider on layer 5 raises no reveal.
        secret.detectLayers = 1 << 0;
        secret.minAlpha = 0;
        secret.gameObject.SetActive(true);
        var reveals = new List<bool>();
        secret.OnSecretReveal += reveals.Add;
        var piece = Piece(Vector3.zero, secret);
        var sprite = new GameObject("Glow", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        sprite.transform.SetParent(piece.transform);
        Frames(1);
        material = secret.GetComponent<Renderer>().sharedMaterials[0];
        Assert.Equal(1f, material.color.a);
        Assert.Equal(0f, sprite.color.a);

        Collider2D player = Player(), other = Player(), ignored = Player(5);
        secret.SendMessage("OnTriggerEnter2D", ignored);
        Assert.Empty(reveals);
        // Two players enter. In 25 frames (0.5 s) the wall's alpha falls to 0.5 and the piece's
        // child glow rises to 0.5, and after 30 more frames they reach 0 and 1.
        secret.SendMessage("OnTriggerEnter2D", player);
        secret.SendMessage("OnTriggerEnter2D", other);
        Frames(25);
        Assert.Equal(0.5f, material.color.a, 3);
        Assert.Equal(0.5f, sprite.color.a, 3);
        Frames(30);
        Assert.Equal(0f, material.color.a);
        Assert.Equal(1f, piece.GetComponent<SpriteRenderer>().color.a);

        // One reveal of true has been raised by the first exit. False comes only once the second
        // player has also left, and after 60 frames the wall and glow are fully restored, so the
        // cover stays open while any detected collider is inside.
        secret.SendMessage("OnTriggerExit2D", player);
        Assert.Equal(new[] { true }, reveals);
        secret.SendMessage("OnTriggerExit2D", other);
        Frames(60);
        Assert.Equal(new[] { true, false }, reveals);
        Assert.Equal(1f, material.color.a);
        Assert.Equal(0f, sprite.color.a);
    }

    [Fact]
    public void SecretsWhoseWallsShareAMaterialFadeApart()
    {
        // Both walls start on one shared material. Fading the first leaves the second wall and the
        // shared material at alpha 1, so each secret fades its own material. minAlpha 0.2 is a
        // floor: in 50 frames the alpha falls to 0.2 and no further.
        var shared = new Material();
        var walls = new List<Renderer>();
        foreach (var name in new[] { "Ledge", "Alcove" })
        {
            var secret = Make(name, typeof(MeshRenderer), typeof(RevealSecret)).GetComponent<RevealSecret>();
            secret.GetComponent<Renderer>().sharedMaterials = new[] { shared };
            secret.detectLayers = 1 << 0;
            secret.minAlpha = 0.2f;
            secret.gameObject.SetActive(true);
            walls.Add(secret.GetComponent<Renderer>());
        }
        Frames(1);

        walls[0].SendMessage("OnTriggerEnter2D", Player());
        Frames(50);
        Assert.Equal(0.2f, walls[0].material.color.a, 3);
        Assert.Equal(1f, walls[1].material.color.a);
        Assert.Equal(1f, shared.color.a);
    }

    [Fact]
    public void TheLevelEndClosesOnThePlayerAndFinishesTheLevel()
    {
        // With no one inside, the door's alpha reaches 0 within 60 frames. A player entering and
        // leaving makes the door solid, no longer a trigger, fades it back to 1 and finishes the
        // level, so PlayTime stops advancing.
        var doorMaterial = new Material();
        var door = new GameObject("Door", typeof(MeshRenderer), typeof(BoxCollider2D));
        door.GetComponent<Renderer>().materials = new[] { doorMaterial };
        door.GetComponent<Collider2D>().isTrigger = true;
        var end = Make("LevelEnd", typeof(ReverseSecret)).GetComponent<ReverseSecret>();
        end.targetMaterials = door.GetComponent<Renderer>();
        end.detectLayers = 1 << 0;
        end.gameObject.SetActive(true);
        Frames(60);
        doorMaterial = door.GetComponent<Renderer>().sharedMaterials[0];
        Assert.Equal(0f, doorMaterial.color.a);

        var player = Player();
        end.SendMessage("OnTriggerEnter2D", player);
        end.SendMessage("OnTriggerExit2D", player);
        Assert.False(door.GetComponent<Collider2D>().isTrigger);
        var finishedAt = controller.PlayTime;
        Frames(60);
        Assert.Equal(1f, doorMaterial.color.a);
        Assert.Equal(finishedAt, controller.PlayTime);
    }
}

public class DetectContactTests : Play
{
    [Fact]
    public void ContactsAreCountedPerLayer()
    {
        // Layers 8, 4 and 5 are read here under the names Terrain, Water and UI. Counts and
        // collider lists are kept per layer, the indexer tells whether a layer holds any contact,
        // and Any takes a layer mask.
        var detect = new GameObject("Feet", typeof(DetectContact)).GetComponent<DetectContact>();
        var entered = new List<string>();
        var exited = new List<string>();
        detect.OnEnter += c => entered.Add(c.name);
        detect.OnExit += c => exited.Add(c.name);
        Collider2D ground = Body("Ground", 8), rock = Body("Rock", 8), pool = Body("Pool", 4);
        foreach (var c in new[] { ground, rock, pool }) detect.SendMessage("OnTriggerEnter2D", c);

        Assert.Equal(2, detect.GetCountByType("Terrain"));
        Assert.True(detect["Water"]);
        Assert.False(detect["UI"]);
        Assert.Equal(new[] { ground, rock }, detect.GetCollidersByType("Terrain"));
        Assert.Empty(detect.GetCollidersByType("UI"));
        Assert.True(detect.Any(1 << 4 | 1 << 5));
        Assert.False(detect.Any(1 << 5));
        Assert.Equal(new[] { "Ground", "Rock", "Pool" }, entered);

        detect.SendMessage("OnTriggerExit2D", pool);
        Assert.False(detect["Water"]);
        Assert.False(detect.Any(1 << 4));
        Assert.Empty(Logged);
        // An exit on a layer with no contact held logs an error naming that layer, yet OnExit
        // still fires, so three exits are reported.
        detect.SendMessage("OnTriggerExit2D", pool);
        detect.SendMessage("OnTriggerExit2D", Body("Button", 5));
        Assert.Equal(new[] { "Error: Layer 4 unexpected exit.", "Error: Layer 5 unexpected exit." }, Logged);
        Assert.Equal(new[] { "Pool", "Pool", "Button" }, exited);
    }

    static Collider2D Body(string name, int layer)
    {
        return new GameObject(name, typeof(BoxCollider2D)) { layer = layer }.GetComponent<Collider2D>();
    }
}
