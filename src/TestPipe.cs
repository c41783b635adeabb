/*
 * Records the right controller's path as a growing list of points and draws it as lines. Each
 * Update appends a point and rebuilds the GPU buffer to match the list's length, and
 * OnRenderObject uploads the list and draws it.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestPipe : MonoBehaviour
{
    List<PipeData> data;
    List<Vector3> speeds;
    ComputeBuffer buffer;
    Color tempCol = Color.red;
    public Material mat;

    private void Start()
    {
        data = new List<PipeData>();
        speeds = new List<Vector3>();
        // Replaced on the first Update by a buffer sized to the list.
        buffer = new ComputeBuffer(65535, 60);
    }

    private void Update()
    {
        PipeData pnt = new PipeData();

        pnt.color = Color.Lerp(Color.red, Color.cyan, Mathf.Sin(Time.time * 0.5f) * 0.5f + 0.5f);
        pnt.position = ViveInput.Right.Position;
        // Points the stored rotation from the previous point to the current one; the first point
        // uses the controller's forward direction.
        pnt.rotation = Q2V(Quaternion.LookRotation((data.Count > 0 ? ViveInput.Right.Position - data[data.Count - 1].position : ViveInput.Right.Forward), ViveInput.Right.Up));
        pnt.time = Time.time;
        pnt.speed = ViveInput.Right.Velocity * 0.4f;

        data.Add(pnt);

        // Sizes go 1, 3, 5…, giving p0, p1, p1, p2, p2, so each line pair joins consecutive
        // points.
        if(data.Count % 2 == 0)
        {
            data.Add(pnt);
        }

        if (buffer != null)
        {
            buffer.Release();
        }
        // Stride 60 must equal PipeData's size and the shader's struct.
        buffer = new ComputeBuffer(data.Count, 60);

        transform.position += transform.forward * Time.deltaTime;
        transform.Rotate(13 * Time.deltaTime, -10 * Time.deltaTime, 20f * Time.deltaTime);
    }

    private void OnRenderObject()
    {
        buffer.SetData(data.ToArray());

        mat.SetBuffer("bufferPoints", buffer);
        mat.SetPass(0);
        Graphics.DrawProcedural(MeshTopology.Lines, buffer.count);
    }

    private void OnDestroy()
    {
        buffer.Release();
        buffer.Dispose();
    }

    private Vector4 Q2V(Quaternion input)
    {
        return new Vector4(input.x, input.y, input.z, input.w);
    }
}
