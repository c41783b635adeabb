/*
 * Draws world-space debug lines as thin stretched copies of the unit cube mesh. Start builds the
 * shared static mesh, list and material, so the static DrawLine calls depend on it having run
 * first. The timed overload queues a line with its own material copy, which Update redraws every
 * frame until its stop time and then destroys. The untimed overload draws once.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorldDebug : MonoBehaviour
{
	public Material inputMat;

	private static Mesh mesh;

	private static Material lineMat;
	private static List<WorldDebugLine> lines;

	private void Start()
	{
		// Retrieve mesh from dummy cube
		GameObject dummy = GameObject.CreatePrimitive(PrimitiveType.Cube);
		mesh = new Mesh();
		Mesh dummyMesh = dummy.GetComponent<MeshFilter>().mesh;
		mesh.vertices = dummyMesh.vertices;
		mesh.normals = dummyMesh.normals;
		mesh.uv = dummyMesh.uv;
		mesh.triangles = dummyMesh.triangles;
		GameObject.Destroy(dummy);

		lines = new List<WorldDebugLine>();
		lineMat = inputMat;
	}

	private void Update()
	{
		// For render the debug lines
		for (int i = 0; i < lines.Count; i++)
		{
			Graphics.DrawMesh(mesh, lines[i].matrix, lines[i].material, 0);

			// An expiring line is still drawn on its last frame. The i-- stops the next entry from
			// being skipped after RemoveAt shifts the list down.
			if (Time.time > lines[i].stopTime)
			{
				GameObject.Destroy(lines[i].material);
				lines.RemoveAt(i);
				i--;
			}
		}
	}

	public static void DrawLine(Vector3 start, Vector3 end, Color color, float time)
	{
		Vector3 midPoint = start + (end - start) *0.5f;
		Quaternion rotation = Quaternion.LookRotation((end - start).normalized);
		// The cube is one unit per side, so start (0,0,0) and end (0,0,2) give midpoint (0,0,1)
		// and a 0.005 by 0.005 by 2 box.
		Vector3 scale = new Vector3(0.005f, 0.005f, (end - start).magnitude);

		WorldDebugLine currLine = new WorldDebugLine();
		currLine.matrix = Matrix4x4.TRS(midPoint, rotation, scale);
		currLine.stopTime = Time.time + time;
		currLine.material = new Material(lineMat);
		currLine.material.color = color;
		lines.Add(currLine);
	}

	public static void DrawLine(Vector3 start, Vector3 end, Color color)
	{
		Vector3 midPoint = start + (end - start) * 0.5f;
		Quaternion rotation;
		if ((end - start).magnitude != 0)
			rotation = Quaternion.LookRotation((end - start).normalized);
		else
			rotation = Quaternion.identity;
		Vector3 scale = new Vector3(0.005f, 0.005f, (end - start).magnitude);

		WorldDebugLine currLine = new WorldDebugLine();
		currLine.matrix = Matrix4x4.TRS(midPoint, rotation, scale);
		currLine.stopTime = 0;
		currLine.material = new Material(lineMat);
		currLine.material.color = color;
		// Drawn for this frame only and never added to the list; its material copy is destroyed
		// after a delay, so in a later frame than the one that draws it.
		Graphics.DrawMesh(mesh, currLine.matrix, currLine.material, 0);
		GameObject.Destroy(currLine.material, Time.deltaTime);
	}
}
