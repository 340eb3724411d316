using UnityEngine;
using System;

public class GamePadAxes
{
    internal GamePadAxes(Vector2 lStick, Vector2 rStick, float lTrigger, float rTrigger)
    {
        this.LStick = lStick;
        this.RStick = rStick;
        this.LTrigger = lTrigger;
        this.RTrigger = rTrigger;
    }

    public Vector2 LStick { get; private set; }
    public Vector2 RStick { get; private set; }
    public float LTrigger { get; private set; }
    public float RTrigger { get; private set; }
}

public struct GamePadState
{
	private readonly bool isConnected;
    private readonly uint packetNumber;
    private readonly GamePadButtons buttons;
    private readonly GamePadButtons buttonsPressed;
    private readonly GamePadButtons buttonsReleased;
    private readonly GamePadAxes axes;
    private readonly int frame;

	internal GamePadState(GamePadState oldState, bool isConnected, GamePad.RawState rawState, GamePad.Utils.GamePadDeadZone deadZone)
	{
        this.isConnected = isConnected;
        if (!isConnected)
        {
            rawState.dwPacketNumber = 0;
            rawState.stateData.wButtons = 0;
            rawState.stateData.bLeftTrigger = 0;
            rawState.stateData.bRightTrigger = 0;
            rawState.stateData.sThumbLX = 0;
            rawState.stateData.sThumbLY = 0;
            rawState.stateData.sThumbRX = 0;
            rawState.stateData.sThumbRY = 0;
        }
        packetNumber = rawState.dwPacketNumber;
        frame = Time.frameCount;

        // Buttons
        this.buttons = (GamePadButtons)rawState.stateData.wButtons;

        this.axes = new GamePadAxes(
            GamePad.Utils.ApplyLeftStickDeadZone(rawState.stateData.sThumbLX, rawState.stateData.sThumbLY, deadZone),
            GamePad.Utils.ApplyRightStickDeadZone(rawState.stateData.sThumbRX, rawState.stateData.sThumbRY, deadZone),
            GamePad.Utils.ApplyTriggerDeadZone(rawState.stateData.bLeftTrigger, deadZone),
            GamePad.Utils.ApplyTriggerDeadZone(rawState.stateData.bRightTrigger, deadZone)
        );

        this.buttonsPressed = buttons & (~oldState.Buttons);
        this.buttonsReleased = oldState.Buttons & (~buttons);
	}


    public uint PacketNumber {
        get { return packetNumber; }
    }

    public bool IsConnected
    {
        get { return this.isConnected; }
    }

    public GamePadButtons Buttons
    {
        get { return this.buttons; }
    }

    public GamePadButtons ButtonsPressed
    {
        get { return this.buttonsPressed; }
    }

    public GamePadButtons ButtonsReleased
    {
        get { return this.buttonsReleased; }
    }

    public GamePadAxes Axes
    {
        get { return this.axes; }
    }

    public bool GetButton(GamePadButtons button)
    {
        return (Buttons & button) != 0;
    }

    public bool GetButtonPressed(GamePadButtons button)
    {
        return (ButtonsPressed & button) != 0;
    }

    public bool GetButtonReleased(GamePadButtons button)
    {
        return (ButtonsReleased & button) != 0;
    }

    static internal GamePadState CompareAndCreateState(GamePadState oldState, bool isConnected, GamePad.RawState rawState, GamePad.Utils.GamePadDeadZone deadZone)
    {
        if (isConnected == oldState.isConnected && rawState.dwPacketNumber == oldState.packetNumber && Time.frameCount == oldState.frame)
            return oldState;

        return new GamePadState(oldState, isConnected, rawState, deadZone);
    }
}

public static class GamePad
{
#if WINDOWS_PHONE || (WINDOWS && XBOX) || (UNITY_WP8 && !UNITY_EDITOR)
    public static readonly bool IsSupported = true;
#else
    public static readonly bool IsSupported = false;
#endif

	public static readonly int NumGamePads = 4;
    private static readonly GamePadState[] PrevState = new GamePadState[NumGamePads];
    private static readonly float[] DisconnectedTime = new float[NumGamePads];

	public static GamePadState PlayerOne
	{
		get { return GetState(0); }
	}

	public static GamePadState PlayerTwo
	{
		get { return GetState(1); }
	}

	public static GamePadState PlayerThree
	{
		get { return GetState(2); }
	}

	public static GamePadState PlayerFour
	{
		get { return GetState(3); }
	}

	public static GamePadState GetState(uint playerIndex)
	{
		return GetState(playerIndex, GamePad.Utils.GamePadDeadZone.IndependentAxes);
	}

	private static GamePadState GetState(uint playerIndex, GamePad.Utils.GamePadDeadZone deadZone)
	{
		RawState state;
		bool isConnected = XInputGetState(playerIndex, out state) == ErrorSuccess;
		PrevState[playerIndex] = GamePadState.CompareAndCreateState(PrevState[playerIndex], isConnected, state, deadZone);
		return PrevState[playerIndex];
	}


    public static void SetVibration(uint playerIndex, float leftMotor, float rightMotor)
    {
        XInputSetState(playerIndex, leftMotor, rightMotor);
    }

	#region Enable

	public static bool Enable
	{
		set
		{
			XInput.Driver.XInputEnable(value);
		}
	}

	#endregion

	#region Native

	#region RawState

	internal struct RawState
	{
        public uint dwPacketNumber;
		public GamePad stateData;

		public struct GamePad
		{
            public ushort wButtons;
            public byte bLeftTrigger;
            public byte bRightTrigger;
            public short sThumbLX;
            public short sThumbLY;
            public short sThumbRX;
            public short sThumbRY;
        }
	}

	#endregion

	// The driver is the XInput stand-in (stubs/XInput).
	private const uint ErrorSuccess = XInput.Driver.ErrorSuccess;

	private static uint XInputGetState(uint playerIndex, out RawState state)
	{
		XInput.XInputState native;
		uint result = XInput.Driver.XInputGetState(playerIndex, out native);
		state.dwPacketNumber = native.dwPacketNumber;
		state.stateData.wButtons = native.Gamepad.wButtons;
		state.stateData.bLeftTrigger = native.Gamepad.bLeftTrigger;
		state.stateData.bRightTrigger = native.Gamepad.bRightTrigger;
		state.stateData.sThumbLX = native.Gamepad.sThumbLX;
		state.stateData.sThumbLY = native.Gamepad.sThumbLY;
		state.stateData.sThumbRX = native.Gamepad.sThumbRX;
		state.stateData.sThumbRY = native.Gamepad.sThumbRY;
		return result;
	}

	private static void XInputSetState(uint playerIndex, float leftMotor, float rightMotor)
	{
		var vibration = new XInput.XInputVibration {
			wLeftMotorSpeed = (ushort)(Mathf.Clamp01(leftMotor) * ushort.MaxValue),
			wRightMotorSpeed = (ushort)(Mathf.Clamp01(rightMotor) * ushort.MaxValue)
		};
		XInput.Driver.XInputSetState(playerIndex, ref vibration);
	}

	#endregion

	internal static class Utils
	{
		#region Const Dead Zone Values

		private const int LeftStickDeadZone = 7849;
		private const int RightStickDeadZone = 8689;
		private const int TriggerDeadZone = 30;

		#endregion

		#region Enums

		public enum GamePadDeadZone { Circular, IndependentAxes, None }

		#endregion

		#region Apply Dead Zones

		public static float ApplyTriggerDeadZone(byte value, GamePadDeadZone deadZoneMode)
		{
			return ApplyDeadZone(value, byte.MaxValue, deadZoneMode == GamePadDeadZone.None ? 0 : TriggerDeadZone);
		}

		public static Vector2 ApplyLeftStickDeadZone(short valueX, short valueY, GamePadDeadZone deadZoneMode)
		{
			return ApplyStickDeadZone(valueX, valueY, deadZoneMode, LeftStickDeadZone);
		}

		public static Vector2 ApplyRightStickDeadZone(short valueX, short valueY, GamePadDeadZone deadZoneMode)
		{
			return ApplyStickDeadZone(valueX, valueY, deadZoneMode, RightStickDeadZone);
		}

        private static Vector2 ApplyStickDeadZone(short valueX, short valueY, GamePadDeadZone deadZoneMode, int deadZoneSize)
        {
            if (deadZoneMode == GamePadDeadZone.Circular)
            {
                var dist = (float)Math.Sqrt(((float)valueX * (float)valueX) + ((float)valueY * (float)valueY));
                var realDist = ApplyDeadZone(dist, short.MaxValue, deadZoneSize);

                realDist = (realDist > 0) ? realDist / dist : 0;

                return new Vector2(Mathf.Clamp (valueX * realDist, -1.0f, 1.0f), Mathf.Clamp(valueY * realDist, -1.0f, 1.0f));
            }
            else if (deadZoneMode == GamePadDeadZone.IndependentAxes)
            {
                return new Vector2(
                                ApplyDeadZone(valueX, short.MaxValue, deadZoneSize), 
                                ApplyDeadZone(valueY, short.MaxValue, deadZoneSize)
                            );
            }
            else
            {
                return new Vector2(
                                ApplyDeadZone(valueX, short.MaxValue, 0), 
                                ApplyDeadZone(valueY, short.MaxValue, 0)
                            );
            }

			}

		private static float ApplyDeadZone(float value, float maxValue, float deadZoneSize)
        {
            if (value < -deadZoneSize)
                value += deadZoneSize;
            else if (value > deadZoneSize)
                value -= deadZoneSize;
            else
                return 0;

            value /= maxValue - deadZoneSize;

            return Mathf.Clamp(value, -1.0f, 1.0f);
        }

		#endregion
	}
}
