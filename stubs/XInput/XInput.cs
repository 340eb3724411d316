/*
 * Stand-in for the XInput gamepad driver (a device). Four pads. A pad that has been plugged in
 * reports its buttons, triggers and sticks with a packet number that changes with every new
 * report; one not plugged in answers not connected. While disabled (XInputEnable(false)) a
 * connected pad reports neutral values. Motor speeds set through vibration are kept so they can be
 * read back. Whoever plays the pads (the example, a test) plugs them in and reports.
 */
namespace XInput
{
    public struct XInputGamepad
    {
        public ushort wButtons;
        public byte bLeftTrigger;
        public byte bRightTrigger;
        public short sThumbLX;
        public short sThumbLY;
        public short sThumbRX;
        public short sThumbRY;
    }

    public struct XInputState
    {
        public uint dwPacketNumber;
        public XInputGamepad Gamepad;
    }

    public struct XInputVibration
    {
        public ushort wLeftMotorSpeed;
        public ushort wRightMotorSpeed;
    }

    public static class Driver
    {
        public const uint ErrorSuccess = 0;
        public const uint ErrorDeviceNotConnected = 1167;
        public const int MaxPads = 4;

        static readonly bool[] connected = new bool[MaxPads];
        static readonly XInputState[] states = new XInputState[MaxPads];
        static readonly XInputVibration[] vibrations = new XInputVibration[MaxPads];
        static bool enabled = true;

        public static uint XInputGetState(uint userIndex, out XInputState state)
        {
            state = new XInputState();
            if (userIndex >= MaxPads || !connected[userIndex]) return ErrorDeviceNotConnected;
            state = states[userIndex];
            if (!enabled) state.Gamepad = new XInputGamepad();
            return ErrorSuccess;
        }

        public static uint XInputSetState(uint userIndex, ref XInputVibration vibration)
        {
            if (userIndex >= MaxPads || !connected[userIndex]) return ErrorDeviceNotConnected;
            vibrations[userIndex] = enabled ? vibration : new XInputVibration();
            return ErrorSuccess;
        }

        /// <summary>Turns reporting on or off; a change is a new report of every pad.</summary>
        public static void XInputEnable(bool enable)
        {
            if (enable == enabled) return;
            enabled = enable;
            for (int i = 0; i < MaxPads; i++) states[i].dwPacketNumber++;
        }

        // The player's side: plugging pads in and out, reporting, reading the motors.

        public static void PlugIn(uint userIndex)
        {
            connected[userIndex] = true;
            states[userIndex] = new XInputState { dwPacketNumber = states[userIndex].dwPacketNumber + 1 };
        }

        public static void Unplug(uint userIndex)
        {
            connected[userIndex] = false;
            vibrations[userIndex] = new XInputVibration();
        }

        public static void Report(uint userIndex, XInputGamepad gamepad)
        {
            states[userIndex].Gamepad = gamepad;
            states[userIndex].dwPacketNumber++;
        }

        public static XInputVibration Vibration(uint userIndex)
        {
            return vibrations[userIndex];
        }
    }
}
