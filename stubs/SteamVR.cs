// Stand-in for the SteamVR plugin and the headset and controllers behind it, which can't be had
// here: only the members that the scripts, the example and the tests call. Each device holds the
// pose, motion, trigger pull and buttons that a host sets on it, and reads them as the plugin does.
using UnityEngine;
using Valve.VR;

namespace Valve.VR
{
    public enum EVRButtonId
    {
        k_EButton_ApplicationMenu = 1,
        k_EButton_Grip = 2,
        k_EButton_SteamVR_Touchpad = 32,
        k_EButton_SteamVR_Trigger = 33,
    }
}

public static class SteamVR_Controller
{
    public static class ButtonMask
    {
        public const ulong ApplicationMenu = 1ul << (int)EVRButtonId.k_EButton_ApplicationMenu;
        public const ulong Grip = 1ul << (int)EVRButtonId.k_EButton_Grip;
        public const ulong Touchpad = 1ul << (int)EVRButtonId.k_EButton_SteamVR_Touchpad;
    }

    static readonly Device[] devices = new Device[16];

    public static Device Input(int deviceIndex) => devices[deviceIndex] ??= new Device((uint)deviceIndex);

    public class Device
    {
        public uint index { get; }
        // Set by the host; pressed and touched are button masks.
        public bool hasTracking;
        public Vector3 position, velocity, angularVelocity;
        public Quaternion rotation = Quaternion.identity;
        public float trigger;
        public ulong pressed, touched;
        ulong nowPressed, lastPressed, nowTouched, lastTouched;
        int frame = -1;

        public Device(uint index) { this.index = index; }

        // The host's state is taken once a frame, so Down and Up compare it with the last frame's.
        void Update()
        {
            if (frame == Time.frameCount)
                return;
            frame = Time.frameCount;
            (lastPressed, nowPressed) = (nowPressed, pressed);
            (lastTouched, nowTouched) = (nowTouched, touched);
        }

        public bool GetPress(ulong buttonMask) { Update(); return (nowPressed & buttonMask) != 0; }
        public bool GetPressDown(ulong buttonMask) { Update(); return (nowPressed & ~lastPressed & buttonMask) != 0; }
        public bool GetTouchDown(ulong buttonMask) { Update(); return (nowTouched & ~lastTouched & buttonMask) != 0; }
        public bool GetTouchUp(ulong buttonMask) { Update(); return (lastTouched & ~nowTouched & buttonMask) != 0; }
        public Vector2 GetAxis(EVRButtonId buttonId) => buttonId == EVRButtonId.k_EButton_SteamVR_Trigger ? new Vector2(trigger, 0) : default;
        public void TriggerHapticPulse(ushort durationMicroSec, EVRButtonId buttonId) => Debug.Log($"Haptic pulse of {durationMicroSec}μs on device {index}");
    }
}

// Puts its device's pose on its transform each frame, before the scripts that read it.
[DefaultExecutionOrder(-200)]
public class SteamVR_TrackedObject : MonoBehaviour
{
    public enum EIndex { Hmd, Device1, Device2 }

    public EIndex index;
    public Transform origin;

    void Update()
    {
        SteamVR_Controller.Device device = SteamVR_Controller.Input((int)index);
        transform.position = device.position;
        transform.rotation = device.rotation;
    }
}
