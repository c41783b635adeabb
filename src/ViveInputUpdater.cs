/*
 * Copies the tracked headset and controllers into ViveInput's static fields once a frame. Read
 * builds a fresh ControllerState from each tracked object's transform and from the controller
 * device at its index. A button reads as PressDown on a press's first frame, Pressed while held,
 * and Released otherwise.
 */
using UnityEngine;
using Valve.VR;

/// <summary>
/// Fills ViveInput each frame, before the other scripts' Update, from the tracked headset and
/// controllers; the last frame's states move to the Last copies.
/// </summary>
[DefaultExecutionOrder(-100)]
public class ViveInputUpdater : MonoBehaviour
{
    public SteamVR_TrackedObject left, right, hmd;

    private void Update()
    {
        ViveInput.LastLeft = ViveInput.Left;
        ViveInput.LastRight = ViveInput.Right;
        ViveInput.LastHMD = ViveInput.HMD;
        ViveInput.Left = Read(left);
        ViveInput.Right = Read(right);
        ViveInput.HMD = Read(hmd);
    }

    private ControllerState Read(SteamVR_TrackedObject tracked)
    {
        SteamVR_Controller.Device device = SteamVR_Controller.Input((int)tracked.index);
        ControllerState state = new ControllerState();
        state.Index = (int)tracked.index;
        state.IsTracked = device.hasTracking;
        state.Position = tracked.transform.position;
        state.Forward = tracked.transform.forward;
        state.Up = tracked.transform.up;
        state.Velocity = device.velocity;
        // Only the x of the trigger axis carries the pull.
        state.TriggerAxis = device.GetAxis(EVRButtonId.k_EButton_SteamVR_Trigger).x;
        state.Buttons.Grip = Read(device, SteamVR_Controller.ButtonMask.Grip);
        state.Buttons.Menu = Read(device, SteamVR_Controller.ButtonMask.ApplicationMenu);
        return state;
    }

    private ButtonState Read(SteamVR_Controller.Device device, ulong buttonMask)
    {
        // PressDown is checked first because GetPress is also true on that frame and would
        // otherwise hide it.
        if (device.GetPressDown(buttonMask))
        {
            return ButtonState.PressDown;
        }

        return device.GetPress(buttonMask) ? ButtonState.Pressed : ButtonState.Released;
    }
}
