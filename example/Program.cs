// The start: it does the engine's part for the scripts in src/. It builds what a scene would hold,
// feeds the headset's and controllers' state from standard input, a frame a line (the format is in
// the README), runs the player loop, and after the last frame prints what the engine holds.
// Run it from the repository's root, where userprefs.txt and src/MakeCubes.compute are.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using static SteamVR_Controller;

static class Program
{
    static void Main()
    {
        // RunComputeShader gets this same kernel too, so the report shows whatever either script
        // last set on it.
        ComputeShader kernel = new ComputeShader(File.ReadAllText("src/MakeCubes.compute"));
        ViveInputUpdater input = new GameObject("ViveInput").AddComponent<ViveInputUpdater>();
        // Hmd, Device1 and Device2 take device slots 0, 1 and 2, the same slots that each frame
        // line fills through Input(0), Input(1) and Input(2).
        input.hmd = Tracked(SteamVR_TrackedObject.EIndex.Hmd);
        input.left = Tracked(SteamVR_TrackedObject.EIndex.Device1);
        input.right = Tracked(SteamVR_TrackedObject.EIndex.Device2);

        MakeCubes cubes = new GameObject("Cubes").AddComponent<MakeCubes>();
        cubes.materialOptions = new[] { "points", "lines", "cubes" }.Select(name => new Material { name = name }).ToArray();
        cubes.mat = cubes.materialOptions[0];
        cubes.compute = kernel;
        cubes.leftSpawner = input.left.transform;
        cubes.rightSpawner = input.right.transform;

        ReflectionProbe probe = new GameObject("ReflectionProbe").AddComponent<ReflectionProbe>();
        probe.gameObject.AddComponent<ReflectionProbeFollow>();
        new GameObject("Pipe").AddComponent<TestPipe>().mat = new Material { name = "pipe" };
        new GameObject("WorldDebug").AddComponent<WorldDebug>().inputMat = new Material { name = "debug" };
        new GameObject("StaticFPS").AddComponent<StaticFPS>();
        new GameObject("RunComputeShader").AddComponent<RunComputeShader>().shader = kernel;

        GameObject ball = new GameObject("Ball");
        ball.AddComponent<Rigidbody>();
        // Instantiate names each copy of the prefab Ball(Clone), the name the report looks for,
        // which leaves the template ball out of the report.
        SteamVR_TestThrow thrower = input.right.gameObject.AddComponent<SteamVR_TestThrow>();
        thrower.prefab = ball;
        thrower.attachPoint = input.right.gameObject.AddComponent<Rigidbody>();

        int frames = 0;
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # run no frame.
            if (words.Length == 0 || words[0].StartsWith("#"))
                continue;
            // Commands run between frames and advance no time. A vibrate goes left only when its
            // second word is left, and a third word above 65535 makes ushort.Parse throw.
            if (words[0] == "vibrate" && words[1] == "left")
                ViveInput.SendVibrationLeft(ushort.Parse(words[2]));
            else if (words[0] == "vibrate")
                ViveInput.SendVibrationRight(ushort.Parse(words[2]));
            else if (words[0] == "line" && words.Length > 3)
                WorldDebug.DrawLine(V(words[1]), V(words[2]), Color.red, F(words[3]));
            else if (words[0] == "line")
                WorldDebug.DrawLine(V(words[1]), V(words[2]), Color.red);
            else
            {
                // Any other line is a frame in three |-separated parts: left hand, right hand,
                // headset position. For 0,1,0 0,0,0 0.5 grip | 0,1,0 0,0,0 0 - | 0,1.7,0, the left
                // trigger is 0.5 with grip held and the right hand holds nothing.
                string[] parts = line.Split('|');
                Hand(Input(1), parts[0]);
                Hand(Input(2), parts[1]);
                // The headset's rotation is never set, so it stays identity.
                Input(0).position = V(parts[2].Trim());
                // Each frame adds 1/90 s to Time and one to frameCount, which the device stub
                // needs to tell a new press from a held one.
                PlayerLoop.RunFrame();
                frames++;
            }
        }

        Console.WriteLine($"frames: {frames}");
        // With no Points draw, FirstOrDefault gives a default tuple, so count prints 0.
        Console.WriteLine($"points drawn: {Graphics.procedural.FirstOrDefault(d => d.topology == MeshTopology.Points).count}");
        Console.WriteLine($"sent to the kernel: dispatch {kernel.dispatched}; " + string.Join(", ", kernel.values.Where(v => !(v.Value is ComputeBuffer)).Select(v => $"{v.Key} {v.Value}")));
        Console.WriteLine($"spawners' scale: left {cubes.leftSpawner.localScale}, right {cubes.rightSpawner.localScale}");
        Console.WriteLine($"probe: at {probe.transform.position}, centre {probe.center}");
        Console.WriteLine($"ribbon points: {Graphics.procedural.FirstOrDefault(d => d.topology == MeshTopology.Lines).count}");
        Console.WriteLine($"debug lines drawn: {Graphics.meshes.Count}");
        foreach (Rigidbody thrown in Resources.FindObjectsOfTypeAll<Rigidbody>().Where(body => body.gameObject.name == "Ball(Clone)"))
            Console.WriteLine($"thrown: at {thrown.transform.position}, velocity {thrown.velocity}, held {thrown.GetComponent<FixedJoint>() != null}");
    }

    static SteamVR_TrackedObject Tracked(SteamVR_TrackedObject.EIndex index)
    {
        SteamVR_TrackedObject tracked = new GameObject(index.ToString()).AddComponent<SteamVR_TrackedObject>();
        tracked.index = index;
        Input((int)index).hasTracking = true;
        return tracked;
    }

    // A hand: position, velocity, trigger, and the buttons held (grip, menu, pad for a thumb on the touchpad, or -).
    static void Hand(Device device, string text)
    {
        string[] words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // The fourth word is required: use - for no buttons, or join names with commas, as in
        // grip,menu.
        string[] held = words[3].Split(',');
        device.position = V(words[0]);
        device.velocity = V(words[1]);
        device.trigger = F(words[2]);
        device.pressed = (held.Contains("grip") ? ButtonMask.Grip : 0) | (held.Contains("menu") ? ButtonMask.ApplicationMenu : 0);
        // pad sets a touch, not a press.
        device.touched = held.Contains("pad") ? ButtonMask.Touchpad : 0;
    }

    /// <summary>
    /// InvariantCulture keeps . as the decimal separator in any locale.
    /// </summary>
    static float F(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    static Vector3 V(string text)
    {
        // Fewer than three numbers throws, and any numbers past the third are ignored.
        float[] xyz = text.Split(',').Select(F).ToArray();
        return new Vector3(xyz[0], xyz[1], xyz[2]);
    }
}
