/*
 * Tests scene flow, pause handling and quality-dependent texture sizes through the Host's scene
 * list and frame stepping. FlowTests registers three scenes and a builder that logs each name it
 * builds. PauseTests wires overlays, a resume button and an event system onto the game controller
 * before activating it. QualityTests checks the texture sizes a new controller gets at each
 * quality level.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FlowTests : Play
{
    readonly List<string> built = new List<string>();

    public FlowTests()
    {
        // Scene indices follow this array: 0 is Preloader, 1 is MainMenu and 2 is Level1.
        Host.Scenes = new[] { "Preloader", "MainMenu", "Level1" };
        // The builder records every scene it builds, so the order of loads can be checked, and
        // gives each scene except the preloader a fresh game controller.
        Host.SceneBuilder = name =>
        {
            built.Add(name);
            if (name == "Preloader") new GameObject("Preloader", typeof(Preloader));
            else Controller();
        };
    }

    /// <summary>
    /// Looked up by tag on each use, since a scene load replaces the controller.
    /// </summary>
    static GameController Current { get { return GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>(); } }

    [Fact]
    public void ThePreloaderWaitsThreeSecondsThenLoadsTheMainMenu()
    {
        Host.Load(0);
        // 149 frames fall short of three seconds and two more pass it; by then the preloader is
        // gone and the menu is built.
        Frames(149);
        Assert.Equal("Preloader", Application.loadedLevelName);
        Frames(2);
        Assert.Equal("MainMenu", Application.loadedLevelName);
        Assert.Empty(Object.FindObjectsOfType<Preloader>());
    }

    [Fact]
    public void LoadNewLevelLoadsItsSceneOnStateEnter()
    {
        var behaviour = ScriptableObject.CreateInstance<LoadNewLevel>();
        behaviour.SceneToLoad = "Level1";
        behaviour.OnStateEnter(null, new AnimatorStateInfo(), 0);
        Frames(1);
        // Index 2 is Level1, so the scene named in SceneToLoad was loaded one frame after state
        // entry.
        Assert.Equal(2, Application.loadedLevel);
    }

    [Fact]
    public void TheGameMovesBetweenScenesAndQuits()
    {
        Host.Load(1);
        Current.StartNewGame();
        Frames(1);
        Assert.Equal("Level1", Application.loadedLevelName);
        Frames(10);
        Current.RestartLevel();
        Frames(1);
        Assert.Equal("Level1", Application.loadedLevelName);
        // Restarting rebuilds Level1, and time since level load starts again from 0.
        Assert.Equal(0f, Time.timeSinceLevelLoad);
        Current.GameOver();
        Frames(1);
        Assert.Equal("MainMenu", Application.loadedLevelName);
        Current.StartNewGame();
        Frames(1);
        Current.LevelOut();
        Frames(1);
        // Load(1) builds MainMenu first; each start, restart, game over and level exit then adds
        // one scene, and only one tagged GameController is left after all of them.
        Assert.Equal(new[] { "MainMenu", "Level1", "Level1", "MainMenu", "Level1", "MainMenu" }, built);
        Assert.Single(GameObject.FindGameObjectsWithTag("GameController"));

        Assert.False(Application.quitRequested);
        Current.ExitGame();
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void GetStringTranslatedFormatsAText()
    {
        var text = new GameObject("Label", typeof(Text)).GetComponent<Text>();
        Controller().GetStringTranslated(text, "{0} of {1}", new[] { "2", "5" });
        Assert.Equal("2 of 5", text.text);
    }
}

public class PauseTests : Play
{
    readonly GameController controller;
    readonly GameObject normal, paused;
    readonly Button resume;

    public PauseTests()
    {
        // The event system sits under the controller, and the overlays are assigned before the
        // controller is activated and given one frame to start.
        controller = Controller(false);
        new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem)).transform.SetParent(controller.transform);
        normal = new GameObject("Normal", typeof(GameOverlayController));
        paused = new GameObject("Paused");
        resume = new GameObject("Resume", typeof(Button), typeof(CancelMenu)).GetComponent<Button>();
        resume.transform.SetParent(paused.transform);
        controller.NormalOverlay = normal;
        controller.PausedOverlay = paused;
        controller.gameObject.SetActive(true);
        Frames(1);
    }

    /// <summary>
    /// Paused means time stopped, the normal overlay hidden, the paused overlay shown and the
    /// resume button selected; unpaused means the reverse, with nothing selected.
    /// </summary>
    void AssertPaused(bool expected)
    {
        Assert.Equal(expected ? 0f : 1f, Time.timeScale);
        Assert.Equal(!expected, normal.activeSelf);
        Assert.Equal(expected, paused.activeSelf);
        Assert.Equal(expected ? resume.gameObject : null, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
    }

    [Fact]
    public void EscapeTogglesThePause()
    {
        AssertPaused(false);
        Host.PressKey(KeyCode.Escape);
        Frames(1);
        AssertPaused(true);
        // A frame without a new key press leaves the pause as it is, so one press toggles only
        // once.
        Frames(1);
        AssertPaused(true);
        Host.PressKey(KeyCode.Escape);
        Frames(1);
        AssertPaused(false);
    }

    [Fact]
    public void TheApplicationPauseAndTheMenuButtonPauseAndCancelResumes()
    {
        controller.SendMessage("OnApplicationPause", false);
        AssertPaused(false);
        controller.SendMessage("OnApplicationPause", true);
        AssertPaused(true);
        // The application coming back does not resume the game; only cancel does.
        controller.SendMessage("OnApplicationPause", false);
        AssertPaused(true);

        resume.GetComponent<CancelMenu>().OnCancel(null);
        AssertPaused(false);
        // Cancelling while not paused leaves the game running instead of toggling the pause.
        resume.GetComponent<CancelMenu>().OnCancel(null);
        AssertPaused(false);

        normal.GetComponent<GameOverlayController>().OnMenuButtonClick();
        AssertPaused(true);
    }

    [Fact]
    public void QuitGameQuitsOnCancel()
    {
        var start = new GameObject("Start", typeof(QuitGame));
        start.GetComponent<QuitGame>().OnCancel(null);
        Assert.True(Application.quitRequested);
    }
}

public class QualityTests : Play
{
    [Theory]
    [InlineData(0, 1024, 512, 256, 128)]
    [InlineData(1, 1, 1, 1, 1)]
    [InlineData(2, 2048, 1024, 2048, 1024)]
    public void AwakeSizesTheTexturesForTheQualityLevel(int level, int colorWidth, int colorHeight, int lightWidth, int lightHeight)
    {
        // At level 0 the light texture is a quarter of the colour texture's size on each side, at
        // level 2 the textures are 2048 by 1024 and 1024 by 1024...
        QualitySettings.SetQualityLevel(level);
        var controller = Controller();
        Assert.Equal(new[] { colorWidth, colorHeight, lightWidth, lightHeight },
            new[] { controller.ColorTexture.width, controller.ColorTexture.height, controller.LightTexture.width, controller.LightTexture.height });
    }
}
