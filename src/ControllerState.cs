using UnityEngine;

/// <summary>
/// One frame of a tracked device's state, as ViveInput holds it.
/// </summary>
public struct ControllerState
{
    public int Index;
    public bool IsTracked;
    public Vector3 Position;
    public Vector3 Forward;
    public Vector3 Up;
    public Vector3 Velocity;
    public float TriggerAxis;
    public Buttons Buttons;
}

public struct Buttons
{
    public ButtonState Grip;
    public ButtonState Menu;
}

/// <summary>
/// Released is the default, so an unread controller has no button held.
/// </summary>
public enum ButtonState
{
    Released,
    PressDown,
    Pressed
}
