using UnityEngine;

/// <summary>
/// One particle, 56 bytes, laid out as the CubeData struct of MakeCubes.compute.
/// </summary>
public struct CubeData
{
    public Vector3 position;
    public Vector3 velocity;
    public Vector3 scale;
    public Color color;
    public float mass;
}
