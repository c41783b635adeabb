/*
 * These tests build MakeCubes through Cubes, each time with a fresh scene and optionally a
 * userprefs.txt file, then run frames. They check how prefs are parsed, the shape of the starting
 * cloud, the values sent to the compute kernel each frame, and the menu reset. Buffer reads the
 * outputBuffer the script sets on its compute shader.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MakeCubesTests
{
    /// <summary>
    /// MakeCubes as a scene holds it, its userprefs.txt written where LoadData reads it (none when
    /// prefs is null); it starts on the first frame.
    /// </summary>
    static MakeCubes Cubes(string prefs)
    {
        ViveInputUpdater input = Rig.Build();
        string folder = Directory.CreateTempSubdirectory().FullName;
        if (prefs != null)
            File.WriteAllText(Path.Combine(folder, "userprefs.txt"), prefs);
        // dataPath points at an Assets child of the temp folder, so the prefs file written in the
        // folder itself is the one in dataPath's parent.
        Application.dataPath = Path.Combine(folder, "Assets");
        MakeCubes cubes = new GameObject("cubes").AddComponent<MakeCubes>();
        cubes.cubeCount = 300;
        cubes.materialOptions = new[] { new Material { name = "points" }, new Material { name = "lines" }, new Material { name = "cubes" } };
        // The cubes material is the starting choice, and it is kept when no renderStyle is given
        // (see 169).
        cubes.mat = cubes.materialOptions[2];
        cubes.compute = Rig.Kernel();
        cubes.leftSpawner = input.left.transform;
        cubes.rightSpawner = input.right.transform;
        return cubes;
    }

    static ComputeBuffer Buffer(MakeCubes cubes) => (ComputeBuffer)cubes.compute.values["outputBuffer"];

    [Fact]
    public void UserPrefsAreReadWithTheirRules()
    {
        // Expected results: the commented line is skipped; cubeCount 0 is raised to 1 and sizes
        // the buffer; force 500 is capped at 200; the padded "Lines" picks material 1;
        // antiAliasing 3 becomes 4; "fast" leaves maxVelocity at 8; lightRadius 0 becomes 0.1.
        MakeCubes cubes = Cubes("// a comment: cubeCount: 5\ncubeCount: 0\ncontrollerForce: 500\nrenderStyle:  Lines\nantiAliasing: 3\nmaxVelocity: fast\nlightRadius: 0\n");
        // This is set before the first frame, so the 4 asserted at 159 comes from the prefs value
        // and not from what was already there.
        QualitySettings.antiAliasing = 2;
        Rig.Frames(1);
        Assert.Equal((1, 1, 200f, 8f, 0.1f), (cubes.cubeCount, Buffer(cubes).count, cubes.controllerForce, cubes.maxVelocity, cubes.lightRadius));
        Assert.Same(cubes.materialOptions[1], cubes.mat);
        Assert.Equal(4, QualitySettings.antiAliasing);

        // An unknown style is expected to fall back to material 0, and an antiAliasing of 6 to
        // become 8.
        cubes = Cubes("renderStyle: sparkles\nantiAliasing: 6\n");
        Rig.Frames(1);
        Assert.Same(cubes.materialOptions[0], cubes.mat);
        Assert.Equal(8, QualitySettings.antiAliasing);

        cubes = Cubes(null);
        Rig.Frames(1);
        Assert.Equal((300, 50f), (cubes.cubeCount, cubes.controllerForce));
        Assert.Same(cubes.materialOptions[2], cubes.mat);

        // Dotted values whatever the locale.
        CultureInfo locale = CultureInfo.CurrentCulture, comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        (comma.NumberFormat.NumberDecimalSeparator, comma.NumberFormat.NumberGroupSeparator) = (",", ".");
        // A culture with a comma decimal separator checks that "0.25" still parses as a quarter.
        CultureInfo.CurrentCulture = comma;
        try
        {
            cubes = Cubes("dispersionDistance: 0.25\n");
            Rig.Frames(1);
        }
        finally
        {
            CultureInfo.CurrentCulture = locale;
        }
        Assert.Equal(0.25f, cubes.dispersionDistance);
    }

    [Fact]
    public void CloudStartsInABallWithChargesInRange()
    {
        MakeCubes cubes = Cubes(null);
        Rig.Frames(1);
        ComputeBuffer buffer = Buffer(cubes);
        Assert.Same(buffer, cubes.mat.values["bufferPoints"]);
        Assert.Equal((300, 56), (buffer.count, buffer.stride));
        CubeData[] cloud = (CubeData[])buffer.data;
        Assert.Equal(300, cloud.Length);
        // Every starting position is expected to lie within 0.5 of (0, 1.2, 0).
        Assert.All(cloud, cube => Assert.InRange((cube.position - new Vector3(0, 1.2f, 0)).magnitude, 0, 0.5f));
        Assert.All(cloud, cube => Assert.InRange(cube.mass, cubes.minCharge, cubes.maxCharge));
    }

    [Fact]
    public void EachFrameSendsTheControllersAndDrawsThePoints()
    {
        MakeCubes cubes = Cubes(null);
        Rig.Right.trigger = 1;
        Rig.Right.pressed = SteamVR_Controller.ButtonMask.Grip;
        Rig.Left.trigger = 0.5f;
        // Two frames are run so that the grip is held rather than just pressed.
        Rig.Frames(2);
        var sent = cubes.compute.values;
        // Grip flips the right hand's pull to a push of a tenth once it is held.
        Assert.Equal((-5f, 25f, 0.995f, 90f), ((float)sent["controllerMassR"], (float)sent["controllerMassL"], (float)sent["dampening"], (float)sent["timePerFrame"]));
        // Spawner scale is expected to follow the trigger: 0.05 at full trigger, 0.025 at half.
        Assert.Equal((0.05f, 0.025f), (cubes.rightSpawner.localScale.x, cubes.leftSpawner.localScale.x));
        Assert.Equal((0, 20, 20, 20), cubes.compute.dispatched);
        Assert.Equal((MeshTopology.Points, 300), Graphics.procedural.Single());
    }

    [Fact]
    public void MenuRestoresTheStartingCloud()
    {
        MakeCubes cubes = Cubes(null);
        Rig.Frames(1);
        CubeData[] start = (CubeData[])Buffer(cubes).data;
        // The kernel's moves, which no GPU runs here.
        Buffer(cubes).SetData(new CubeData[300]);
        // A menu press on the left controller is expected to write the cloud captured at 222 back
        // into the buffer that was zeroed at 224.
        Rig.Left.pressed = SteamVR_Controller.ButtonMask.ApplicationMenu;
        Rig.Frames(1);
        Assert.Equal(start, (CubeData[])Buffer(cubes).data);
    }
}
