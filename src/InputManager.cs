using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Wraps the gamepad API into more unity-esque calls, while adding smoothing to axis readings 
/// in order to provide an 'axis interpolation' layer.
/// </summary>
public class InputManager : MonoBehaviour
{
	/// <summary>
	///  Stores associated raw axis values from the gamepad for access from the various Check functions.
	/// </summary>
	Dictionary<string, float> axisValues = new Dictionary<string, float>();
	/// <summary>
	/// Stores associated bindings between button/trigger names and relevant button/trigger bitmasks
	/// </summary>
	Dictionary<string, GamePadButtons> xinputButtonMappings = new Dictionary<string, GamePadButtons>();
	/// <summary>
	/// Stores associated bindings between axis names and relevant joystick/trigger bitmasks.
	/// </summary>
	Dictionary<string, System.Func<GamePadAxes, float>> xinputAxisBindings = new Dictionary<string, System.Func<GamePadAxes, float>>();

	/// <summary>
	/// Stores individual raw button handlers from the XIJ; used to map 'Check' functions to the
	/// gamepad's individual button featureset, including if a gamepad has been used, if it's
	/// been held down, or if a gamepad has been released.
	/// </summary>
	HashSet<string> downButtons = new HashSet<string>();
	HashSet<string> pressedButtons = new HashSet<string>();
	HashSet<string> releasedButtons = new HashSet<string>();

	/// <summary>
	/// Static instance of the input manager. This is used throughout the sample project to get raw axis values
	/// and check if gamepad buttons were pressed.
	/// </summary>
	public static InputManager Instance { get; private set; }

	public InputManager() {
		Instance = this;
	}

	/// <summary>
	/// Returns the current value of a scalar axis. If the axis was not defined, or could not be read, 0.0f is returned.
	/// </summary>
	/// <param name="name">Name of the axis to read.</param>
	/// <returns>The current value of the axis</returns>
	public float GetScalarAxis(string name) {
		float value;
		
		// Did we get the value?
		if (axisValues.TryGetValue(name, out value))
			return value;
		
		return 0.0f;
	}

	/// <summary>
	/// Returns true if the specified button is currently down.
	/// </summary>
	/// <param name="button">Name of the button.</param>
	/// <returns>True if the button is currently down</returns>
	public bool IsButtonDown(string button) {
		return downButtons.Contains(button);
	}

	/// <summary>
	/// Returns true if the specified button has been pressed this frame.
	/// </summary>
	/// <param name="button">Button.</param>
	/// <returns>True if the button has been pressed</returns>
	public bool WasButtonPressed(string button) {
		return pressedButtons.Contains(button);
	}

	/// <summary>
	/// Returns true if the specified button has been released this frame.
	/// </summary>
	/// <param name="button">Button.</param>
	/// <returns>True if the button has been released</returns>
	public bool WasButtonReleased(string button) {
		return releasedButtons.Contains(button);
	}

	/// <summary>
	/// Sets up required bindings, based on installed inputs.
	/// </summary>
	void Awake() 
    {
		// Check for Xbox input.
		if (!GamePad.IsSupported) 
        {
			// No support for xbox, disable this source.
			this.enabled = false;
			return;
		}

		// Specify mappings between the xbox gamepad API buttons, and the button names used here.
		for (uint gpId = 0; gpId < GamePad.NumGamePads; ++gpId) 
        {
			// D-Pad Controls.
			this.xinputButtonMappings.Add("GamePad" + gpId + ".Up",     GamePadButtons.DPadUp);
			this.xinputButtonMappings.Add("GamePad" + gpId + ".Down",   GamePadButtons.DPadDown);
			this.xinputButtonMappings.Add("GamePad" + gpId + ".Left",   GamePadButtons.DPadLeft);
			this.xinputButtonMappings.Add("GamePad" + gpId + ".Right",  GamePadButtons.DPadRight);
			
			// Main Buttons.
			this.xinputButtonMappings.Add("GamePad" + gpId + ".A",      GamePadButtons.A);
			this.xinputButtonMappings.Add("GamePad" + gpId + ".B",      GamePadButtons.B);
			this.xinputButtonMappings.Add("GamePad" + gpId + ".X",      GamePadButtons.X);
			this.xinputButtonMappings.Add("GamePad" + gpId + ".Y",      GamePadButtons.Y);
			
			// Shoulder Buttons.
			this.xinputButtonMappings.Add("GamePad" + gpId + ".LShoulder",  GamePadButtons.LeftShoulder);
			this.xinputButtonMappings.Add("GamePad" + gpId + ".RShoulder",  GamePadButtons.RightShoulder);
			
			// The 'Thumb' buttons on the analogue sticks.
			this.xinputButtonMappings.Add("GamePad" + gpId + ".LStick",     GamePadButtons.LeftThumb);
			this.xinputButtonMappings.Add("GamePad" + gpId + ".RStick",     GamePadButtons.RightThumb);
			
			// Non-gameplay buttons.
			this.xinputButtonMappings.Add("GamePad" + gpId + ".Start",  GamePadButtons.Start);
			this.xinputButtonMappings.Add("GamePad" + gpId + ".Back",   GamePadButtons.Back);
			this.xinputButtonMappings.Add("GamePad" + gpId + ".Guide",  GamePadButtons.Guide);

			// Axis mappings.
            // Left Joystick
			this.xinputAxisBindings.Add("GamePad" + gpId + ".LStick.X", x => x.LStick.x);
			this.xinputAxisBindings.Add("GamePad" + gpId + ".LStick.Y", x => x.LStick.y);
            // Right Joystick
			this.xinputAxisBindings.Add("GamePad" + gpId + ".RStick.X", x => x.RStick.x);
			this.xinputAxisBindings.Add("GamePad" + gpId + ".RStick.Y", x => x.RStick.y);
            // Trigger Buttons
			this.xinputAxisBindings.Add("GamePad" + gpId + ".LTrigger", x => x.LTrigger);
			this.xinputAxisBindings.Add("GamePad" + gpId + ".RTrigger", x => x.RTrigger);
        }
    }
	
	void OnDisable() {
		GamePad.Enable = false;
	}
	
	void OnEnable() {
		GamePad.Enable = true;
	}

	/// <summary>
	/// Assigns new values against gamepad axes, as well as button 'pressed', 'down', and 'release' when applicable.
	/// </summary>
	void Update() {
        // Clear the previous axis values, and the previously down, pressed and released buttons sets.
		this.axisValues.Clear();
		this.downButtons.Clear();
		this.pressedButtons.Clear();
		this.releasedButtons.Clear();
		
		// Update gamepad states.
        // For each gamepad connected, read the 'GamePadState'
		for (uint gpId = 0; gpId < GamePad.NumGamePads; ++gpId) 
        {
			GamePadState gpState = GamePad.GetState(gpId);
			string padPrefix = "GamePad" + gpId + ".";
			
			// If the gamepad is connected, check for buttons that were down, pressed or released.
			if (gpState.IsConnected) 
            {
				foreach (KeyValuePair<string, GamePadButtons> buttonMapping in this.xinputButtonMappings)
                {
					if (!buttonMapping.Key.StartsWith(padPrefix)) continue;
					this.UpdateButton(gpState.Buttons, gpState.ButtonsPressed, gpState.ButtonsReleased, buttonMapping.Value, buttonMapping.Key);
                }

				foreach (KeyValuePair<string, System.Func<GamePadAxes, float>> axisBinding in this.xinputAxisBindings) 
                {
					if (!axisBinding.Key.StartsWith(padPrefix)) continue;
                	// Get the input axis value and assign it to the axisValues struct.
					float axisValue = axisBinding.Value(gpState.Axes);
					axisValues[axisBinding.Key] = axisValue;
				}
			}
		}
	}
	
	/// <summary>
	/// In cases where new xinput buttons are binded to axes, this function checks if a button is currently down.
	/// </summary>
	void UpdateButton(GamePadButtons down, GamePadButtons pressed, GamePadButtons released, GamePadButtons mask, string name) {
		if ((down & mask) != 0)
			this.downButtons.Add(name);

		if ((pressed & mask) != 0)
			this.pressedButtons.Add(name);

		if ((released & mask) != 0)
			this.releasedButtons.Add(name);
	}
}
