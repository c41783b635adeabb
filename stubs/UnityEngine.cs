// Stand-in for the Unity engine, which can't be had here: only the members that the scripts, the
// example and the tests call. The math is computed for real with Unity's conventions (left-handed,
// z forward). There is no rasterizer, GPU or physics: buffers, shaders and materials keep what is
// set on them and Graphics keeps each frame's draws for a host to read. PlayerLoop runs the
// scripts' messages as the engine's player loop does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => MathF.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w = 0) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static implicit operator Vector4(Vector3 v) => new Vector4(v.x, v.y, v.z);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2}, {w:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 axis = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(axis, v) * 2;
            return v + t * q.w + Vector3.Cross(axis, t);
        }

        // Applied z first, then x, then y, as Unity does.
        public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);

        static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float half = angle * MathF.PI / 360;
            return new Quaternion(axis.x * MathF.Sin(half), axis.y * MathF.Sin(half), axis.z * MathF.Sin(half), MathF.Cos(half));
        }

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            if (forward.sqrMagnitude == 0)
                return identity;
            Vector3 f = forward.normalized, r = Vector3.Cross(upwards, f);
            if (r.sqrMagnitude < 1e-12f)
                r = Vector3.Cross(MathF.Abs(f.x) < 0.9f ? Vector3.right : Vector3.up, f);
            r = r.normalized;
            Vector3 u = Vector3.Cross(f, r);
            System.Numerics.Quaternion q = System.Numerics.Quaternion.CreateFromRotationMatrix(new System.Numerics.Matrix4x4(
                r.x, r.y, r.z, 0, u.x, u.y, u.z, 0, f.x, f.y, f.z, 0, 0, 0, 0, 1));
            return new Quaternion(q.X, q.Y, q.Z, q.W);
        }
    }

    public struct Matrix4x4
    {
        Vector4 column0, column1, column2, column3;

        public Vector4 GetColumn(int index) => index == 0 ? column0 : index == 1 ? column1 : index == 2 ? column2 : column3;

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) => new Matrix4x4
        {
            column0 = q * Vector3.right * s.x,
            column1 = q * Vector3.up * s.y,
            column2 = q * Vector3.forward * s.z,
            column3 = new Vector4(pos.x, pos.y, pos.z, 1),
        };
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color red => new Color(1, 0, 0);
        public static Color cyan => new Color(0, 1, 1);
        public static Color magenta => new Color(1, 0, 1);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp(t, 0, 1);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    public static class Mathf
    {
        /// <summary>
        /// Math.Clamp throws ArgumentException when min is greater than max, unlike Unity's
        /// Mathf.Clamp, which returns a value without throwing.
        /// </summary>
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Max(float a, float b) => MathF.Max(a, b);
        public static float Sin(float f) => MathF.Sin(f);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>
        /// NextDouble stays below 1, so maxInclusive itself is never returned here, unlike Unity,
        /// whose float Range can return it.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 p;
                do p = new Vector3(Range(-1, 1), Range(-1, 1), Range(-1, 1));
                while (p.sqrMagnitude > 1);
                return p;
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Application
    {
        // Where the host points it; by default a project's Assets folder under the working folder.
        public static string dataPath = Path.Combine(Directory.GetCurrentDirectory(), "Assets");
    }

    public static class QualitySettings
    {
        public static int antiAliasing;
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    /// <summary>
    /// This has no effect here: AddComponent does not add the named component, unlike Unity, which
    /// adds it along with the script.
    /// </summary>
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent) { }
    }

    public class DefaultExecutionOrder : Attribute
    {
        public int order;
        public DefaultExecutionOrder(int order) { this.order = order; }
    }

    public enum MeshTopology { Lines, Points }

    public enum PrimitiveType { Cube }

    public class Object
    {
        internal static readonly List<Object> all = new List<Object>();
        internal static readonly List<(Object target, float time)> destroyLater = new List<(Object, float)>();
        bool destroyed;
        public string name;

        public Object() { all.Add(this); }

        /// <summary>
        /// Only this conversion sees destruction. == is not overloaded here, so a destroyed object
        /// still compares unequal to null, unlike Unity.
        /// </summary>
        public static implicit operator bool(Object o) => o != null && !o.destroyed;

        public static void Destroy(Object obj, float t = 0) => destroyLater.Add((obj, Time.time + t));

        public static void DestroyImmediate(Object obj) => obj.Kill();

        internal virtual void Kill()
        {
            destroyed = true;
            all.Remove(this);
        }

        // Copies the object and, for a GameObject, each of its components, which then wake.
        public static T Instantiate<T>(T original) where T : Object
        {
            // MemberwiseClone copies fields as they are, so a cloned component's references to the
            // original's components keep pointing at the original, and a cloned Component keeps
            // the original's gameObject. Unity remaps references inside the copy and clones a
            // component's whole GameObject.
            T copy = (T)original.Copy();
            copy.name = original.name + "(Clone)";
            if (copy is GameObject go)
            {
                go.components = go.components.Select(c => { Component part = (Component)c.Copy(); part.gameObject = go; return part; }).ToList();
                go.components.ForEach(part => PlayerLoop.Send(part, "Awake"));
            }
            return copy;
        }

        Object Copy()
        {
            Object copy = (Object)MemberwiseClone();
            all.Add(copy);
            return copy;
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.all.OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public Transform transform => GetComponent<Transform>();

        public T AddComponent<T>() where T : Component, new()
        {
            T part = new T();
            part.gameObject = this;
            components.Add(part);
            PlayerLoop.Send(part, "Awake");
            return part;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        internal override void Kill()
        {
            components.ToList().ForEach(part => part.Kill());
            base.Kill();
        }

        // A unit cube centred on the origin: four vertices a face, wound clockwise seen from outside.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var uv = new List<Vector2>();
            var triangles = new List<int>();
            foreach (Vector3 n in new[] { Vector3.right, -Vector3.right, Vector3.up, -Vector3.up, Vector3.forward, -Vector3.forward })
            {
                Vector3 u = new Vector3(n.y, n.z, n.x), v = Vector3.Cross(n, u);
                triangles.AddRange(new[] { 0, 1, 2, 0, 2, 3 }.Select(i => vertices.Count + i));
                foreach (Vector2 corner in new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) })
                {
                    vertices.Add((n + u * (corner.x * 2 - 1) + v * (corner.y * 2 - 1)) * 0.5f);
                    normals.Add(n);
                    uv.Add(corner);
                }
            }
            // Only a MeshFilter is added, unlike Unity's primitive, which also gets a MeshRenderer
            // and a BoxCollider.
            GameObject cube = new GameObject(type.ToString());
            cube.AddComponent<MeshFilter>().mesh = new Mesh { vertices = vertices.ToArray(), normals = normals.ToArray(), uv = uv.ToArray(), triangles = triangles.ToArray() };
            return cube;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal override void Kill()
        {
            base.Kill();
            gameObject.components.Remove(this);
            PlayerLoop.Send(this, "OnDestroy");
        }
    }

    public class MonoBehaviour : Component { }

    // No hierarchy is kept: position and rotation are in world space, and parent is only a reference.
    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        public Transform parent;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public void Rotate(float xAngle, float yAngle, float zAngle) => rotation = rotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        public Vector3 TransformVector(Vector3 vector) => rotation * Vector3.Scale(localScale, vector);
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public float maxAngularVelocity = 7;
    }

    public class FixedJoint : Component
    {
        public Rigidbody connectedBody;
    }

    public class ReflectionProbe : Component
    {
        public Vector3 center;
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices, normals;
        public Vector2[] uv;
        public int[] triangles;
    }

    // A blank placeholder: no draw shader. It keeps what the scripts set on it, by name.
    public class Material : Object
    {
        public Color color;
        public readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            values = new Dictionary<string, object>(source.values);
        }

        // Applies the values set so far to the draws that follow, as the GPU sees them.
        public bool SetPass(int pass)
        {
            Graphics.pass = new Dictionary<string, object>(values);
            return true;
        }

        public void SetBuffer(string name, ComputeBuffer value) => values[name] = value;
        public void SetFloat(string name, float value) => values[name] = value;
    }

    // Made from a .compute file's text. It keeps what is set on it and its last dispatch; with no GPU,
    // the kernel is not run.
    public class ComputeShader : Object
    {
        readonly List<string> kernels;
        public readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public (int kernel, int x, int y, int z) dispatched;

        public ComputeShader(string source)
        {
            kernels = Regex.Matches(source, @"^\s*#pragma\s+kernel\s+(\w+)", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToList();
        }

        public int FindKernel(string name)
        {
            int index = kernels.IndexOf(name);
            if (index < 0)
                throw new ArgumentException($"Kernel '{name}' not found.");
            return index;
        }

        /// <summary>
        /// kernelIndex is ignored, so one set of values serves every kernel, unlike Unity, where a
        /// buffer is bound per kernel.
        /// </summary>
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) => values[name] = buffer;
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetVector(string name, Vector4 value) => values[name] = value;
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) => dispatched = (kernelIndex, threadGroupsX, threadGroupsY, threadGroupsZ);
    }

    // Keeps the data last uploaded to it, and refuses more bytes than count x stride.
    public class ComputeBuffer : IDisposable
    {
        public int count { get; }
        public int stride { get; }
        public Array data { get; private set; }

        public ComputeBuffer(int count, int stride)
        {
            this.count = count;
            this.stride = stride;
        }

        public void SetData(Array data)
        {
            if (data.Length * Marshal.SizeOf(data.GetType().GetElementType()) > count * stride)
                throw new ArgumentException($"SetData: {data.Length} elements don't fit a buffer of {count} x {stride} bytes.");
            this.data = (Array)data.Clone();
        }

        public void Release() => data = null;
        public void Dispose() => Release();
    }

    public class RenderTexture : Object
    {
        public int width, height, depth;
        public bool enableRandomWrite;
        bool created;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public bool Create() => created = true;
        public bool IsCreated() => created;
    }

    // The draws of the last frame that the player loop finished; a draw made between frames goes
    // to the next one.
    public static class Graphics
    {
        public static List<(MeshTopology topology, int count)> procedural = new List<(MeshTopology, int)>();
        public static List<(Mesh mesh, Matrix4x4 matrix, Material material)> meshes = new List<(Mesh, Matrix4x4, Material)>();
        public static Dictionary<string, object> pass;
        static List<(MeshTopology, int)> nextProcedural = new List<(MeshTopology, int)>();
        static List<(Mesh, Matrix4x4, Material)> nextMeshes = new List<(Mesh, Matrix4x4, Material)>();

        public static void DrawProcedural(MeshTopology topology, int vertexCount) => nextProcedural.Add((topology, vertexCount));
        /// <summary>
        /// layer is ignored here, unlike Unity, where it decides which cameras draw the mesh.
        /// </summary>
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) => nextMeshes.Add((mesh, matrix, material));

        internal static void EndFrame()
        {
            (procedural, nextProcedural) = (nextProcedural, new List<(MeshTopology, int)>());
            (meshes, nextMeshes) = (nextMeshes, new List<(Mesh, Matrix4x4, Material)>());
        }
    }

    // The engine's player loop: Awake when a component is added, Start once before a script's first
    // frame, then each frame FixedUpdate, Update and OnRenderObject in execution order, and at the
    // end of the frame the destroys whose delay is over. Reset is an editor message: never sent.
    public static class PlayerLoop
    {
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

        public static void RunFrame(float deltaTime = 1f / 90)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            // A script added during the frame starts on the next one.
            List<MonoBehaviour> scripts = Scripts();
            foreach (MonoBehaviour script in scripts.Where(started.Add))
                Send(script, "Start");
            // FixedUpdate runs exactly once a frame here, unlike Unity, which runs it on a fixed
            // timestep, zero or more times a frame. LateUpdate is never sent here.
            foreach (string message in new[] { "FixedUpdate", "Update", "OnRenderObject" })
                foreach (MonoBehaviour script in scripts.Where(s => s))
                    Send(script, message);
            foreach (var doomed in Object.destroyLater.Where(d => d.time <= Time.time).ToList())
            {
                Object.destroyLater.Remove(doomed);
                if (doomed.target)
                    doomed.target.Kill();
            }
            Graphics.EndFrame();
        }

        // Empties the scene, as loading an empty one would; time goes on.
        public static void Clear()
        {
            Object.all.Clear();
            Object.destroyLater.Clear();
            started.Clear();
            Graphics.EndFrame();
            Graphics.EndFrame();
        }

        static List<MonoBehaviour> Scripts() => Resources.FindObjectsOfTypeAll<MonoBehaviour>()
            .OrderBy(s => s.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0).ToList();

        // Finds the message by name on the component's own class, private ones included; an
        // exception in a script is logged and the loop goes on, as in the engine.
        internal static void Send(Object target, string message)
        {
            try
            {
                target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }
}
