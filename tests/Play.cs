/*
 * Test helper: starts each test from a fresh host (no objects, time at zero, pads unplugged) and
 * plays the host's part: building objects, stepping frames, collecting what was logged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Play
{
    protected readonly List<string> Logged = new List<string>();

    protected Play()
    {
        Host.Reset();
        for (uint i = 0; i < XInput.Driver.MaxPads; i++) XInput.Driver.Unplug(i);
        XInput.Driver.XInputEnable(true);
        Application.logMessageReceived += (message, stack, type) => Logged.Add(type + ": " + message);
    }

    /// <summary>An inactive object, so that fields can be set before Awake, as a scene does.</summary>
    protected static GameObject Make(string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        foreach (var type in components) go.AddComponent(type);
        return go;
    }

    /// <summary>A GameController with its InputManager, camera and render textures, as a scene holds it.</summary>
    protected static GameController Controller(bool active = true)
    {
        var go = Make("GameController", typeof(InputManager), typeof(GameController));
        go.tag = "GameController";
        var controller = go.GetComponent<GameController>();
        controller.MainCamera = new GameObject("Camera", typeof(Camera)).GetComponent<Camera>();
        controller.ColorTexture = new RenderTexture(1, 1, 0);
        controller.LightTexture = new RenderTexture(1, 1, 0);
        go.SetActive(active);
        return controller;
    }

    protected static void Pad(GamePadButtons buttons, short leftX = 0)
    {
        XInput.Driver.Report(0, new XInput.XInputGamepad { wButtons = (ushort)buttons, sThumbLX = leftX });
    }

    /// <summary>The pad presses the buttons for one frame, then lets go for one.</summary>
    protected static void Press(GamePadButtons buttons)
    {
        Pad(buttons);
        Frames(1);
        Pad(GamePadButtons.None);
        Frames(1);
    }

    protected static void Frames(int count, float deltaTime = 0.02f)
    {
        for (int i = 0; i < count; i++) Host.Frame(deltaTime);
    }

    protected static float Area(Vector3 a, Vector3 b, Vector3 c)
    {
        return Math.Abs((b.x - a.x) * (c.y - a.y) - (c.x - a.x) * (b.y - a.y)) / 2;
    }
}
