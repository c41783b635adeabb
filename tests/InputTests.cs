/*
 * These tests move the simulated SteamVR devices through Rig, advance the player loop and check
 * what ViveInput, the throw script, the reflection probe follower and the pipe ribbon produce.
 * Each test starts with Rig.Build, which clears the player loop and resets every device, so
 * nothing carries over from an earlier test. Device fields set before Rig.Frames are what that
 * frame reads.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class InputTests
{
    [Fact]
    public void ControllerStateFollowsTheDeviceFrameByFrame()
    {
        // Build has already run one frame with nothing pressed, so the frame at 16 is the first to
        // see the grip, which makes it PressDown.
        Rig.Build();
        Rig.Right.position = new Vector3(1, 2, 3);
        Rig.Right.velocity = new Vector3(0, 0, 4);
        Rig.Right.trigger = 0.5f;
        Rig.Right.pressed = SteamVR_Controller.ButtonMask.Grip;
        Rig.Frames(1);
        // Index 2 is expected because Rig.Right is SteamVR_Controller.Input(2), the Device2
        // tracked object.
        Assert.Equal((2, true, 3f, 4f, 0.5f), (ViveInput.Right.Index, ViveInput.Right.IsTracked, ViveInput.Right.Position.z, ViveInput.Right.Velocity.z, ViveInput.Right.TriggerAxis));
        Assert.Equal(ButtonState.PressDown, ViveInput.Right.Buttons.Grip);

        Rig.Right.pressed |= SteamVR_Controller.ButtonMask.ApplicationMenu;
        Rig.Frames(1);
        Assert.Equal(ButtonState.Pressed, ViveInput.Right.Buttons.Grip);
        Assert.Equal(ButtonState.PressDown, ViveInput.Right.Buttons.Menu);
        // LastRight is expected to hold the previous frame's state, so the grip still reads
        // PressDown there while Right already reads Pressed.
        Assert.Equal(ButtonState.PressDown, ViveInput.LastRight.Buttons.Grip);

        Rig.Right.pressed = 0;
        Rig.Frames(1);
        Assert.Equal(ButtonState.Released, ViveInput.Right.Buttons.Grip);
        // The left controller was never pressed, so its grip is still Released after three frames.
        Assert.Equal(ButtonState.Released, ViveInput.Left.Buttons.Grip);
    }

    [Fact]
    public void HapticPulseIsClampedAndSentOnlyToATrackedController()
    {
        Rig.Build();
        // The left controller goes untracked for the frame at 37, so the vibration at 43 is
        // expected to log no pulse.
        Rig.Left.hasTracking = false;
        Rig.Frames(1);

        // 5000μs is over the limit and is expected to be clamped to 3999μs and sent to device 2,
        // the right controller.
        string log = Rig.Log(() => ViveInput.SendVibrationRight(5000));
        Assert.Contains("5000μs is above maximum", log);
        Assert.Contains("Haptic pulse of 3999μs on device 2", log);
        Assert.Contains("0μs is below minimum", Rig.Log(() => ViveInput.SendVibrationRight(0)));
        Assert.DoesNotContain("Haptic pulse of", Rig.Log(() => ViveInput.SendVibrationLeft(100)));
    }

    [Fact]
    public void TouchpadHoldsAnObjectAndReleaseThrowsIt()
    {
        ViveInputUpdater input = Rig.Build();
        GameObject prefab = new GameObject("ball");
        prefab.AddComponent<Rigidbody>();
        SteamVR_TestThrow thrower = input.right.gameObject.AddComponent<SteamVR_TestThrow>();
        thrower.prefab = prefab;
        // The FixedJoint holding the spawned ball is expected to connect to this Rigidbody on the
        // controller.
        thrower.attachPoint = input.right.gameObject.AddComponent<Rigidbody>();
        Transform origin = new GameObject("origin").transform;
        origin.rotation = Quaternion.Euler(0, 90, 0);
        input.right.origin = origin;

        Rig.Right.position = new Vector3(0, 1, 0);
        Rig.Frames(1);
        Rig.Right.touched = SteamVR_Controller.ButtonMask.Touchpad;
        Rig.Frames(1);
        // One frame of touchpad touch spawns exactly one held ball, placed at the controller's
        // height of 1.
        FixedJoint joint = Resources.FindObjectsOfTypeAll<FixedJoint>().Single();
        Assert.Same(thrower.attachPoint, joint.connectedBody);
        Assert.Equal(1, joint.transform.position.y);

        Rig.Right.velocity = new Vector3(0, 0, 2);
        Rig.Right.angularVelocity = new Vector3(0, 10, 0);
        Rig.Right.touched = 0;
        Rig.Frames(1);
        Rigidbody thrown = joint.GetComponent<Rigidbody>();
        Assert.Empty(Resources.FindObjectsOfTypeAll<FixedJoint>());
        // The origin turns tracking space a quarter turn about y: forward becomes right.
        Assert.Equal(2, thrown.velocity.x, 4);
        // The ball's maxAngularVelocity is expected to be raised to the controller's angular
        // speed, 10.
        Assert.Equal(10, thrown.maxAngularVelocity, 4);

        // With no origin the velocity is not rotated, so the second ball keeps the tracking-space
        // z of 2.
        input.right.origin = null;
        Rig.Right.touched = SteamVR_Controller.ButtonMask.Touchpad;
        Rig.Frames(1);
        Rig.Right.touched = 0;
        Rig.Frames(1);
        Assert.Equal(2, Resources.FindObjectsOfTypeAll<Rigidbody>().Single(r => r.gameObject.name == "ball(Clone)" && r != thrown).velocity.z);

        PlayerLoop.RunFrame(15);
        // The first thrown ball is expected to be destroyed by now, and a destroyed Unity object
        // converts to false.
        Assert.False(thrown.gameObject);
    }

    [Fact]
    public void ReflectionProbeSitsAtTheHeadsetWithAFixedCentre()
    {
        Rig.Build();
        GameObject room = new GameObject("probe");
        ReflectionProbe probe = room.AddComponent<ReflectionProbe>();
        room.AddComponent<ReflectionProbeFollow>();
        Rig.Hmd.position = new Vector3(1, 1.7f, -2);
        Rig.Frames(1);
        Vector3 centre = probe.transform.position + probe.center;
        Assert.Equal((1f, 1.7f, -2f), (probe.transform.position.x, probe.transform.position.y, probe.transform.position.z));
        // The probe moves to the headset at (1, 1.7, -2), so a centre fixed at (0, 2.5, 0) means
        // probe.center is expected to be (-1, 0.8, 2).
        Assert.Equal((0f, 2.5f, 0f), (centre.x, centre.y, centre.z));
    }

    [Fact]
    public void RibbonDoublesEveryOtherPointIntoLineEnds()
    {
        Rig.Build();
        TestPipe pipe = new GameObject("pipe").AddComponent<TestPipe>();
        pipe.mat = new Material();
        for (int x = 1; x <= 3; x++)
        {
            Rig.Right.position = new Vector3(x, 0, 0);
            Rig.Frames(1);
        }
        // What the draw reads: the buffer bound when the pass was set.
        PipeData[] points = (PipeData[])((ComputeBuffer)Graphics.pass["bufferPoints"]).data;
        // Positions 1, 2 and 3 from three frames are expected to fill the buffer as 1, 2, 2, 3, 3,
        // which is five vertices drawn as lines.
        Assert.Equal(new float[] { 1, 2, 2, 3, 3 }, points.Select(p => p.position.x));
        Assert.Equal((MeshTopology.Lines, 5), Graphics.procedural.Single());
    }
}
