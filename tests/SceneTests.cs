using System.Linq;
using UnityEngine;
using Xunit;

public class SceneTests
{
    [Fact]
    public void DebugLinesAreDrawnUntilTheirTime()
    {
        Rig.Build();
        new GameObject("debug").AddComponent<WorldDebug>().inputMat = new Material();
        Rig.Frames(1);
        WorldDebug.DrawLine(Vector3.zero, Vector3.up, Color.red, 0.05f);
        WorldDebug.DrawLine(Vector3.zero, Vector3.right, Color.cyan, 0.105f);
        WorldDebug.DrawLine(Vector3.zero, Vector3.forward, Color.magenta);
        Rig.Frames(1);
        Assert.Equal(3, Graphics.meshes.Count);
        // The unit cube is stretched along the line and centred on it.
        Matrix4x4 untimed = Graphics.meshes.Single(m => m.material.color.g == 0 && m.material.color.b == 1).matrix;
        Assert.Equal((0.5f, 1f), (untimed.GetColumn(3).z, untimed.GetColumn(2).z));
        // At 90 frames a second the red line's last frame is the 5th; the cyan one after it is
        // drawn in that frame too, and to its own 10th.
        for (int frame = 2; frame <= 11; frame++)
        {
            Rig.Frames(1);
            float[] drawn = Graphics.meshes.Select(m => m.material.color.r).ToArray();
            Assert.Equal(frame <= 5 ? new float[] { 1, 0 } : frame <= 10 ? new float[] { 0 } : new float[0], drawn);
        }
        // Every line's material copy is gone with it: only the input material is left.
        Assert.Single(Resources.FindObjectsOfTypeAll<Material>());
    }

    [Fact]
    public void ComputeShaderGetsARandomWriteRenderTexture()
    {
        Rig.Build();
        new GameObject("compute").AddComponent<RunComputeShader>().shader = Rig.Kernel();
        Rig.Frames(1);
        RenderTexture texture = Resources.FindObjectsOfTypeAll<RenderTexture>().Single();
        Assert.Equal((256, 256, 24, true, true), (texture.width, texture.height, texture.depth, texture.enableRandomWrite, texture.IsCreated()));
    }
}
