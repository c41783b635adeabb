/*
 * Holds static state for the left and right controllers and the headset, each with a Last copy,
 * and sends haptic pulses that are capped at 3999 µs and only fire for a tracked controller.
 */
using System;
using UnityEngine;
using Valve.VR;

public class ViveInput {
	public static ControllerState Left;
	public static ControllerState LastLeft;

	public static ControllerState Right;
	public static ControllerState LastRight;

	public static ControllerState HMD;
	public static ControllerState LastHMD;

	public static void SendVibrationLeft(ushort microseconds) {
		// A 5000 µs request logs a warning and is sent as 3999 µs; anything up to 3999 passes
		// unchanged.
		if (microseconds >= 4000) {
			Debug.LogWarning("Warning: Haptic pulse of " + microseconds + "μs is above maximum time of 3999μs");
			microseconds = 3999;
		}

		if (microseconds <= 0) {
			Debug.LogWarning("Warning: Haptic pulse of " + microseconds + "μs is below minimum time of 1μs");
		}

		// The pulse goes to the SteamVR device at Left.Index on the touchpad axis; an untracked
		// controller gets nothing.
		if (Left.IsTracked) {
			SteamVR_Controller.Input(Left.Index).TriggerHapticPulse(microseconds, EVRButtonId.k_EButton_SteamVR_Touchpad);
		}
	}

	public static void SendVibrationRight(ushort microseconds) {
		if (microseconds >= 4000) {
			Debug.LogWarning("Warning: Haptic pulse of " + microseconds + "μs is above maximum time of 3999μs");
			microseconds = 3999;
		}

		if (microseconds <= 0) {
			Debug.LogWarning("Warning: Haptic pulse of " + microseconds + "μs is below minimum time of 1μs");
		}

		if (Right.IsTracked) {
			SteamVR_Controller.Input(Right.Index).TriggerHapticPulse(microseconds, EVRButtonId.k_EButton_SteamVR_Touchpad);
		}
	}
}
