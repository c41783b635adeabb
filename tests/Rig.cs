using System;
using System.IO;
using UnityEngine;
using Xunit;

// The scripts share statics and the engine's scene, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Rig
{
    public static SteamVR_Controller.Device Hmd => SteamVR_Controller.Input(0);
    public static SteamVR_Controller.Device Left => SteamVR_Controller.Input(1);
    public static SteamVR_Controller.Device Right => SteamVR_Controller.Input(2);

    /// <summary>
    /// A new scene holding the tracked headset and controllers and the input component, after a
    /// frame with the devices tracked and at rest.
    /// </summary>
    public static ViveInputUpdater Build()
    {
        PlayerLoop.Clear();
        foreach (SteamVR_Controller.Device device in new[] { Hmd, Left, Right })
        {
            device.hasTracking = true;
            device.position = device.velocity = device.angularVelocity = Vector3.zero;
            device.trigger = 0;
            device.pressed = device.touched = 0;
        }
        ViveInputUpdater input = new GameObject("input").AddComponent<ViveInputUpdater>();
        input.hmd = Tracked(SteamVR_TrackedObject.EIndex.Hmd);
        input.left = Tracked(SteamVR_TrackedObject.EIndex.Device1);
        input.right = Tracked(SteamVR_TrackedObject.EIndex.Device2);
        Frames(1);
        return input;
    }

    static SteamVR_TrackedObject Tracked(SteamVR_TrackedObject.EIndex index)
    {
        SteamVR_TrackedObject tracked = new GameObject(index.ToString()).AddComponent<SteamVR_TrackedObject>();
        tracked.index = index;
        return tracked;
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            PlayerLoop.RunFrame();
    }

    /// <summary>
    /// What the action logs to the console.
    /// </summary>
    public static string Log(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    public static ComputeShader Kernel() => new ComputeShader(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "MakeCubes.compute")));
}
