using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// \class XInputSource
/// \brief Defines an Xbox360 gamepad as an interface to control uGUI with XboxGamepad.
/// </summary>
/// 
public class XInputSource : BaseInputModule 
{
	public override void Process() {
		// Store if any direction buttons were currently pressed.
		bool leftPressed = false, rightPressed = false, upPressed = false, downPressed = false;

		// Store if any action buttons were currently pressed.
		bool submitPressed = false, cancelPressed = false;

		// For all connected gamepads.
		for (uint gpId = 0; gpId < GamePad.NumGamePads; ++gpId) {
			GamePadState pad = GamePad.GetState(gpId);
			if (pad.IsConnected == false)
				continue;
			
			// Check if any direction buttons were pressed that frame.
			if ((pad.ButtonsPressed & GamePadButtons.DPadLeft) != 0)
				leftPressed = true;
			if ((pad.ButtonsPressed & GamePadButtons.DPadRight) != 0)
				rightPressed = true;
			if ((pad.ButtonsPressed & GamePadButtons.DPadUp) != 0)
				upPressed = true;
			if ((pad.ButtonsPressed & GamePadButtons.DPadDown) != 0)
				downPressed = true;
			
			// Check if an 'action' button was pressed that frame.
			if ((pad.ButtonsPressed & GamePadButtons.A) != 0)
				submitPressed = true;
			if ((pad.ButtonsPressed & GamePadButtons.B) != 0)
				cancelPressed = true;
		}

		// Convert direction values into X/Y axes, if any were triggered.
		var moveX = 0f;
		var moveY = 0f;
		// X-Axis.
		if (leftPressed && !rightPressed) 
			moveX = -1f;	// Left Direction.
		if (rightPressed && !leftPressed) 
			moveX = 1f;		// Right Direction.

		// Y-Axis.
		if (upPressed && !downPressed) 
			moveY = 1f;		// Up direction.
		if (downPressed && !upPressed) 
			moveY = -1f;	// Down direction.

		// Create event data for the current frame.
		var axisEventData = GetAxisEventData(moveX, moveY, 0.6f);

		// If a button was pressed, trigger the move handler.
		if (Mathf.Abs(moveX) > 0.01f || Mathf.Abs(moveY) > 0.01f) 
        {			
			ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, 
				                  axisEventData,
				                  ExecuteEvents.moveHandler);
		}

		// Fetch basic input data (used for submit / cancel events).
		var eventData = GetBaseEventData();
		
		// Trigger submit or cancel events.
		if (submitPressed) 
        {
			ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, 
				                  eventData,
				                  ExecuteEvents.submitHandler);
		}
		if (cancelPressed) 
        {
			ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, 
				                  eventData,
				                  ExecuteEvents.cancelHandler);
		}
	}

	public override bool ShouldActivateModule() {
		if (!base.ShouldActivateModule())
			return false;

		for (uint gpId = 0; gpId < GamePad.NumGamePads; ++gpId) {
			var pad = GamePad.GetState(gpId);
			if (pad.IsConnected == false)
				continue; // Skip disconnected pads.
			
			// Check for presses.
			if (pad.Buttons != 0)
				return true;
		}
		
		return false;
	}
	
	public override bool IsModuleSupported() {
		// Check for xinput support.
		return GamePad.IsSupported;
	}

	public override void ActivateModule() {
		base.ActivateModule();

		// Find the selected game object.
		GameObject selectedGameObject = eventSystem.currentSelectedGameObject;
		if (selectedGameObject == null)
			selectedGameObject = eventSystem.firstSelectedGameObject;

		// Select it.
		eventSystem.SetSelectedGameObject(selectedGameObject, GetBaseEventData());
	}
	
	public override void DeactivateModule() {
		base.DeactivateModule();
		eventSystem.SetSelectedGameObject(null, GetBaseEventData());
	}
}
