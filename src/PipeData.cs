using UnityEngine;

/// <summary>
/// One ribbon point, 60 bytes, as TestPipe uploads it.
/// </summary>
public struct PipeData
{
    public Color color;
    public Vector3 position;
    public Vector4 rotation;
    public float time;
    public Vector3 speed;
}
