/*
 * A plain holder for a draw matrix, a stop time and a material.
 */
using UnityEngine;

public class WorldDebugLine
{
    public Matrix4x4 matrix;
    public float stopTime;
    public Material material;
}
