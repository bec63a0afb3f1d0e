/*
 * Static presets that fill a JoystickModule with mappings from raw Unity joystick axes and key
 * codes to the game's logical axes and buttons, one method per controller layout plus a dummy.
 * Each method only calls RegisterAxis and RegisterButton on the module it is given, and the
 * methods share no state. Several key codes are often bound to the same logical button, and each
 * controller preset registers one raw axis twice: once as a button pair and once as a right-stick
 * axis.
 */
using Melvezo;
using UnityEngine;

public static class JoystickConfig {
	/// <summary>
	/// Registers all four logical stick axes with JoystickAxisRaw.None and no buttons, so each axis
	/// is registered without a physical source; all four use 0.19.
	/// </summary>
	public static void InitDummy(JoystickModule joystickModule) {
		joystickModule.RegisterAxis(JoystickAxisRaw.None, JoystickAxis.LeftAxisX, JoystickButton.None, JoystickButton.None, 0.19f);
		joystickModule.RegisterAxis(JoystickAxisRaw.None, JoystickAxis.LeftAxisY, JoystickButton.None, JoystickButton.None, 0.19f);
		joystickModule.RegisterAxis(JoystickAxisRaw.None, JoystickAxis.RightAxisX, JoystickButton.None, JoystickButton.None, 0.19f);
		joystickModule.RegisterAxis(JoystickAxisRaw.None, JoystickAxis.RightAxisY, JoystickButton.None, JoystickButton.None, 0.19f);
	}

	/// <summary>
	/// The left stick on AxisX and AxisY also names the d-pad buttons, with 0.3. Face buttons 0 and
	/// 2 map to L1, and 1 and 3 map to R1, so each of those buttons has two key codes.
	/// </summary>
	public static void InitXboxController(JoystickModule joystickModule) {
		joystickModule.RegisterAxis(JoystickAxisRaw.AxisX, JoystickAxis.LeftAxisX, JoystickButton.DpadRight, JoystickButton.DpadLeft, 0.3f);
		joystickModule.RegisterAxis(JoystickAxisRaw.AxisY, JoystickAxis.LeftAxisY, JoystickButton.DpadDown, JoystickButton.DpadUp, 0.3f);
		joystickModule.RegisterButton(KeyCode.JoystickButton0, JoystickButton.L1);
		joystickModule.RegisterButton(KeyCode.JoystickButton1, JoystickButton.R1);
		joystickModule.RegisterButton(KeyCode.JoystickButton2, JoystickButton.L1);
		joystickModule.RegisterButton(KeyCode.JoystickButton3, JoystickButton.R1);

		// The d-pad arrives as Axis6th and Axis7th with no logical axis. Axis7th lists DpadUp
		// before DpadDown, the reverse of the order in the AxisY registration above.
		joystickModule.RegisterAxis(JoystickAxisRaw.Axis6th, JoystickAxis.None, JoystickButton.DpadRight, JoystickButton.DpadLeft, 0.19f);
		joystickModule.RegisterAxis(JoystickAxisRaw.Axis7th, JoystickAxis.None, JoystickButton.DpadUp, JoystickButton.DpadDown, 0.19f);
		// In this method the d-pad buttons get KeyCode.None, so no joystick key is bound to them;
		// they appear only in the axis registrations.
		joystickModule.RegisterButton(KeyCode.None, JoystickButton.DpadLeft);
		joystickModule.RegisterButton(KeyCode.None, JoystickButton.DpadRight);
		joystickModule.RegisterButton(KeyCode.None, JoystickButton.DpadUp);
		joystickModule.RegisterButton(KeyCode.None, JoystickButton.DpadDown);
		// Key codes 6 and 7 both map to Pause, and 4 and 5 add further L1 and R1 sources.
		joystickModule.RegisterButton(KeyCode.JoystickButton6, JoystickButton.Pause);
		joystickModule.RegisterButton(KeyCode.JoystickButton7, JoystickButton.Pause);
		joystickModule.RegisterButton(KeyCode.JoystickButton4, JoystickButton.L1);
		joystickModule.RegisterButton(KeyCode.JoystickButton5, JoystickButton.R1);
		// Axis3rd lists L1 then R1, while the Axis4th pair on the next line lists them in reverse
		// with 0.5. Axis4th is then registered again as RightAxisX, so one raw axis feeds both the
		// R1/L1 pair and the right stick.
		joystickModule.RegisterAxis(JoystickAxisRaw.Axis3rd, JoystickAxis.None, JoystickButton.L1, JoystickButton.R1, 0.19f);
		joystickModule.RegisterAxis(JoystickAxisRaw.Axis4th, JoystickAxis.None, JoystickButton.R1, JoystickButton.L1, 0.5f);
		joystickModule.RegisterAxis(JoystickAxisRaw.Axis4th, JoystickAxis.RightAxisX, JoystickButton.None, JoystickButton.None, 0.19f);
		joystickModule.RegisterAxis(JoystickAxisRaw.Axis5th, JoystickAxis.RightAxisY, JoystickButton.None, JoystickButton.None, 0.19f);
		return;
	}

	/// <summary>
	/// Uses the same left-stick registration as the Xbox preset, but takes face buttons from key
	/// codes 12 to 15 and the d-pad from key codes 4 to 7 instead of from axes.
	/// </summary>
	public static void InitMfiGameController(JoystickModule joystickModule) {
		joystickModule.RegisterAxis(JoystickAxisRaw.AxisX, JoystickAxis.LeftAxisX, JoystickButton.DpadRight, JoystickButton.DpadLeft, 0.3f);
		joystickModule.RegisterAxis(JoystickAxisRaw.AxisY, JoystickAxis.LeftAxisY, JoystickButton.DpadDown, JoystickButton.DpadUp, 0.3f);
		joystickModule.RegisterButton(KeyCode.JoystickButton14, JoystickButton.L1);
		joystickModule.RegisterButton(KeyCode.JoystickButton13, JoystickButton.R1);
		joystickModule.RegisterButton(KeyCode.JoystickButton15, JoystickButton.L1);
		joystickModule.RegisterButton(KeyCode.JoystickButton12, JoystickButton.R1);

		joystickModule.RegisterButton(KeyCode.JoystickButton7, JoystickButton.DpadLeft);	
		joystickModule.RegisterButton(KeyCode.JoystickButton5, JoystickButton.DpadRight);
		joystickModule.RegisterButton(KeyCode.JoystickButton4, JoystickButton.DpadUp);
		joystickModule.RegisterButton(KeyCode.JoystickButton6, JoystickButton.DpadDown);

		// Only JoystickButton0 maps to Pause here, and key codes 8 to 11 alternate between L1 and
		// R1.
		joystickModule.RegisterButton(KeyCode.JoystickButton0, JoystickButton.Pause);
		joystickModule.RegisterButton(KeyCode.JoystickButton8, JoystickButton.L1);
		joystickModule.RegisterButton(KeyCode.JoystickButton9, JoystickButton.R1);
		joystickModule.RegisterButton(KeyCode.JoystickButton10, JoystickButton.L1);
		joystickModule.RegisterButton(KeyCode.JoystickButton11, JoystickButton.R1);

		// Axis3rd serves both as the R1/L1 pair with 0.5 and as RightAxisX, and Axis4th supplies
		// the right stick's Y.
		joystickModule.RegisterAxis(JoystickAxisRaw.Axis3rd, JoystickAxis.None, JoystickButton.R1, JoystickButton.L1, 0.5f);
		joystickModule.RegisterAxis(JoystickAxisRaw.Axis3rd, JoystickAxis.RightAxisX, JoystickButton.None, JoystickButton.None, 0.19f);
		joystickModule.RegisterAxis(JoystickAxisRaw.Axis4th, JoystickAxis.RightAxisY, JoystickButton.None, JoystickButton.None, 0.19f);
		return;
	}

	/// <summary>
	/// Face buttons 0 and 1 both map to L1, while 13 and 2 map to R1.
	/// </summary>
	public static void InitPs4Controller(JoystickModule joystickModule)	{
		joystickModule.RegisterAxis(JoystickAxisRaw.AxisX, JoystickAxis.LeftAxisX, JoystickButton.DpadRight, JoystickButton.DpadLeft, 0.3f);
		joystickModule.RegisterAxis(JoystickAxisRaw.AxisY, JoystickAxis.LeftAxisY, JoystickButton.DpadDown, JoystickButton.DpadUp, 0.3f);
		joystickModule.RegisterButton(KeyCode.JoystickButton0, JoystickButton.L1);
		joystickModule.RegisterButton(KeyCode.JoystickButton1, JoystickButton.L1);
		joystickModule.RegisterButton(KeyCode.JoystickButton13, JoystickButton.R1);
		joystickModule.RegisterButton(KeyCode.JoystickButton2, JoystickButton.R1);

		// The d-pad comes from Axis5th and Axis6th; the KeyCode.None registrations that follow
		// bind no key to the four d-pad buttons.
		joystickModule.RegisterAxis(JoystickAxisRaw.Axis5th, JoystickAxis.None, JoystickButton.DpadRight, JoystickButton.DpadLeft, 0.19f);
		joystickModule.RegisterAxis(JoystickAxisRaw.Axis6th, JoystickAxis.None, JoystickButton.DpadDown, JoystickButton.DpadUp, 0.19f);
		joystickModule.RegisterButton(KeyCode.None, JoystickButton.DpadLeft);
		joystickModule.RegisterButton(KeyCode.None, JoystickButton.DpadRight);
		joystickModule.RegisterButton(KeyCode.None, JoystickButton.DpadUp);
		joystickModule.RegisterButton(KeyCode.None, JoystickButton.DpadDown);

		// Four key codes (6, 7, 8 and 12) all map to Pause.
		joystickModule.RegisterButton(KeyCode.JoystickButton6, JoystickButton.Pause);
		joystickModule.RegisterButton(KeyCode.JoystickButton7, JoystickButton.Pause);
		joystickModule.RegisterButton(KeyCode.JoystickButton8, JoystickButton.Pause);
		joystickModule.RegisterButton(KeyCode.JoystickButton12, JoystickButton.Pause);
		joystickModule.RegisterButton(KeyCode.JoystickButton3, JoystickButton.L1);
		joystickModule.RegisterButton(KeyCode.JoystickButton14, JoystickButton.R1);
		joystickModule.RegisterButton(KeyCode.JoystickButton4, JoystickButton.L1);
		joystickModule.RegisterButton(KeyCode.JoystickButton5, JoystickButton.R1);
		joystickModule.RegisterButton(KeyCode.JoystickButton11, JoystickButton.L1);
		joystickModule.RegisterButton(KeyCode.JoystickButton10, JoystickButton.R1);

		// Axis14th is both the R1/L1 pair with 0.5 and RightAxisX, and Axis15th supplies the right
		// stick's Y.
		joystickModule.RegisterAxis(JoystickAxisRaw.Axis14th, JoystickAxis.None, JoystickButton.R1, JoystickButton.L1, 0.5f);
		joystickModule.RegisterAxis(JoystickAxisRaw.Axis14th, JoystickAxis.RightAxisX, JoystickButton.None, JoystickButton.None, 0.19f);
		joystickModule.RegisterAxis(JoystickAxisRaw.Axis15th, JoystickAxis.RightAxisY, JoystickButton.None, JoystickButton.None, 0.19f);
		return;
	}

}
