/*
 * Drives the game's pad handling through the simulated XInput driver. The constructor plugs pad 0,
 * and each test builds a GameController through the shared helpers, writes pad reports and steps
 * frames. It then checks the time scale, the InputManager's button and axis reads, menu selection
 * and motor speeds. Pad and Press only write a report, and a frame must run before input reads it,
 * so most checks come after Frames or Press.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class GamePadTests : Play
{
    /// <summary>
    /// The base constructor runs first and unplugs every pad, so pad 0 is plugged back in here for
    /// each test. Pad 1 stays unplugged unless a test plugs it.
    /// </summary>
    public GamePadTests()
    {
        XInput.Driver.PlugIn(0);
    }

    [Fact]
    public void StartPausesAndASecondPressResumes()
    {
        Controller();
        Frames(1);

        Press(GamePadButtons.Start);
        Assert.Equal(0f, Time.timeScale);
        Press(GamePadButtons.Start);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void AStartHeldOverSeveralFramesPausesOnce()
    {
        Controller();
        Frames(1);

        // Start is held for five frames. The test expects one pause, a pressed flag that is false
        // once the first frame has passed while the down state stays true, and no resume when the
        // button is released.
        Pad(GamePadButtons.Start);
        Frames(5);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(InputManager.Instance.WasButtonPressed("GamePad0.Start"));
        Assert.True(InputManager.Instance.IsButtonDown("GamePad0.Start"));
        Pad(GamePadButtons.None);
        Frames(5);
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void EachPadsNamesReadThatPadOnly()
    {
        Controller();
        XInput.Driver.PlugIn(1);
        // Pad 0 reports a left stick X of 20000 and no buttons, while pad 1 reports only Start.
        // The time scale stays 1, so Start on pad 1 does not pause, and each pad's named axis
        // reads only its own report.
        Pad(GamePadButtons.None, 20000);
        XInput.Driver.Report(1, new XInput.XInputGamepad { wButtons = (ushort)GamePadButtons.Start });
        Frames(1);

        Assert.Equal(1f, Time.timeScale);
        Assert.True(InputManager.Instance.WasButtonPressed("GamePad1.Start"));
        Assert.Equal(0.4876f, InputManager.Instance.GetScalarAxis("GamePad0.LStick.X"), 4);
        Assert.Equal(0f, InputManager.Instance.GetScalarAxis("GamePad1.LStick.X"));

        // Once pad 0 is unplugged, its axis must read 0 on the next frame rather than keep the
        // last report.
        XInput.Driver.Unplug(0);
        Frames(1);
        Assert.Equal(0f, InputManager.Instance.GetScalarAxis("GamePad0.LStick.X"));
    }

    [Fact]
    public void SticksReadNegativeAndNothingInsideTheDeadZone()
    {
        Controller();
        // -32767 should read as -1. -5000 lies inside the dead zone and should read 0.
        Pad(GamePadButtons.None, -32767);
        Frames(1);
        Assert.Equal(-1f, InputManager.Instance.GetScalarAxis("GamePad0.LStick.X"), 3);

        Pad(GamePadButtons.None, -5000);
        Frames(1);
        Assert.Equal(0f, InputManager.Instance.GetScalarAxis("GamePad0.LStick.X"));
    }

    [Fact]
    public void ThePauseMenuIsNavigatedWithThePad()
    {
        // The controller is built inactive so the overlay and buttons can be wired up before it
        // wakes.
        var controller = Controller(false);
        var events = new GameObject("EventSystem", typeof(EventSystem), typeof(XInputSource));
        events.transform.SetParent(controller.transform);
        var overlay = new GameObject("Paused");
        controller.PausedOverlay = overlay;
        var resume = new GameObject("Resume", typeof(Button), typeof(CancelMenu)).GetComponent<Button>();
        var other = new GameObject("Other", typeof(Button)).GetComponent<Button>();
        resume.transform.SetParent(overlay.transform);
        other.transform.SetParent(overlay.transform);
        resume.navigation.selectOnDown = other;
        other.navigation.selectOnUp = resume;
        var clicks = 0;
        other.onClick.AddListener(() => clicks++);
        controller.gameObject.SetActive(true);
        Frames(1);

        // Escape pauses through the keyboard, and the Resume button, the one carrying CancelMenu,
        // is expected to become selected.
        Host.PressKey(KeyCode.Escape);
        Frames(1);
        Assert.Equal(resume.gameObject, EventSystem.current.currentSelectedGameObject);

        // The DPad moves selection along the navigation links set above, and A clicks the selected
        // button. B, pressed back on Resume, is expected to resume play and hide the overlay.
        Press(GamePadButtons.DPadDown);
        Assert.Equal(other.gameObject, EventSystem.current.currentSelectedGameObject);
        Press(GamePadButtons.A);
        Assert.Equal(1, clicks);
        Press(GamePadButtons.DPadUp);
        Press(GamePadButtons.B);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(overlay.activeSelf);
    }

    [Fact]
    public void AnUnpluggedPadIsNotConnected()
    {
        // Pad 0 was plugged in the constructor, but pad 1 never was.
        Assert.True(GamePad.GetState(0).IsConnected);
        Assert.False(GamePad.GetState(1).IsConnected);
        XInput.Driver.Unplug(0);
        Assert.False(GamePad.GetState(0).IsConnected);
    }

    [Fact]
    public void VibrationReachesTheDriver()
    {
        // Motor strengths from 0 to 1 map onto the ushort range, so 0.5 gives 32767 and 1 gives
        // 65535.
        GamePad.SetVibration(0, 0.5f, 1f);
        Assert.Equal(32767, XInput.Driver.Vibration(0).wLeftMotorSpeed);
        Assert.Equal(65535, XInput.Driver.Vibration(0).wRightMotorSpeed);
    }
}
