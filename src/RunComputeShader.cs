/*
 * At start, finds the CSMain kernel and creates a 256 by 256 render texture with random writes
 * enabled, so compute shaders can write to it.
 */
using UnityEngine;

public class RunComputeShader : MonoBehaviour
{
    public ComputeShader shader;

    void Start()
    {
        RunShader();
    }

    void Update()
    {

    }

    private void RunShader()
    {
        int kernelHandle = shader.FindKernel("CSMain");
        RenderTexture tex = new RenderTexture(256, 256, 24);
        // Random writes must be enabled before Create for a compute shader to write into the
        // texture.
        tex.enableRandomWrite = true;
        tex.Create();
    }
}
