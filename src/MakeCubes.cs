/*
 * Simulates and draws a large set of small cubes on the GPU, steered by two hand controllers and
 * the headset. Start can first override the inspector settings from a text file, then builds a
 * list of starting cube records, uploads it to one ComputeBuffer and binds that buffer to both the
 * compute kernel and the drawing material. Each render, settings and controller state are pushed
 * to the compute shader, the kernel is dispatched and the same buffer is drawn. No data is read
 * back from the GPU, so the CPU list keeps the starting layout, and pressing Menu re-uploads it to
 * restart.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class MakeCubes : MonoBehaviour
{
    public bool loadData = true;
    /// <summary>
    /// Upper bound of the slider matches the clamp LoadData applies, and sets the number of GPU
    /// buffer elements created in Start.
    /// </summary>
    [Range(0, 8000000)]
    public int cubeCount = 100000;
    [Range(0, 200)]
    public float controllerForce = 50;
    [Range(0, 1)]
    public float dispersionDistance = 0.1f;
    [Range(-1, 1)]
    public float dispersionFactor = 0;
    [Range(0, 0.01f)]
    public float dampening = 0.005f;
    [Range(0, 10)]
    public float maxVelocity = 8;
    [Range(0, 10)]
    public float maxForce = 5;
    [Range(0, 10)]
    public float minCharge = 1;
    [Range(0, 10)]
    public float maxCharge = 5;
    [Range(0, 1)]
    public float shadowStrength = 0.5f;
    [Range(0, 1)]
    public float minBrightness = 0.3f;
    [Range(0, 5)]
    public float lightRadius = 2;
    [Range(0, 0.1f)]
    public float minSize = 0.0015f;
    [Range(0, 0.1f)]
    public float maxSize = 0.025f;
    [Range(0, 5)]
    public float maxSizeDistance = 1;
    [Range(0, 1)]
    public float cubeOpacity = 0.5f;
    /// <summary>
    /// LoadData indexes this as 0 for points, 1 for lines and 2 for cubes, so it needs at least
    /// three entries when a renderstyle line is present.
    /// </summary>
    public Material[] materialOptions;
    public Material mat;
    public ComputeShader compute;
    /// <summary>
    /// Their world positions are sent as the two controller positions, and their scale shows how
    /// hard each trigger is pulled.
    /// </summary>
    public Transform leftSpawner, rightSpawner;

    /// <summary>
    /// CPU copy of the starting cube state, kept so Reset can push it back to the GPU.
    /// </summary>
    List<CubeData> cubes;
    /// <summary>
    /// One buffer shared by the compute kernel and the material, so what the kernel writes is what
    /// gets drawn.
    /// </summary>
    ComputeBuffer cubeBuffer;
    int CSKernel;

    private void Start()
    {
        // The file has to be read before the buffer exists, because it can change cubeCount (the
        // buffer size) and swap mat (the material that gets the buffer).
        if(loadData)
        {
            LoadData();
        }

        cubes = new List<CubeData>();
        // Stride of 56 bytes must equal the size of CubeData and of the matching struct in the
        // shader, or elements will be misread.
        cubeBuffer = new ComputeBuffer(cubeCount, 56);
        CSKernel = compute.FindKernel("CSMain");
        CreateBuffer();
    }

    private void LoadData()
    {
        // The file sits one folder above the data folder, beside the built executable.
        string loc = Application.dataPath + "/../userprefs.txt";

        try
        {
            using (StreamReader reader = new StreamReader(loc))
            {
                string line;
                while((line = reader.ReadLine()) != null)
                {
                    if(string.IsNullOrWhiteSpace(line))
                    {
                        continue;
                    }

                    // Lines starting with "//" are comments.
                    if(line.StartsWith("//"))
                    {
                        continue;
                    }

                    // Every space is removed, so "max Velocity : 4.5" becomes "maxVelocity:4.5"
                    // and the key match needs no trimming.
                    string modifLine = "";
                    for(int i = 0; i < line.Length; i++)
                    {
                        if(line[i].Equals(' '))
                        {
                            continue;
                        }

                        modifLine += line[i];
                    }

                    line = modifLine;
                    // Splits into key and value; "maxVelocity:4.5" gives ["maxVelocity", "4.5"],
                    // while "maxVelocity:" gives one part, so parts[1] throws and the inner catch
                    // logs it.
                    string[] parts = line.Split(new string[] { ":" }, System.StringSplitOptions.RemoveEmptyEntries);
                    if (parts[0].ToLower().Equals("cubecount"))
                    {
                        try
                        {
                            // Values outside 1 to 8000000 are pulled to the nearest bound; a parse
                            // failure leaves cubeCount unchanged, yet the "Set" log below still
                            // prints the old value.
                            cubeCount = Mathf.Clamp(int.Parse(parts[1]), 1, 8000000);
                        }
                        catch(System.Exception e)
                        {
                            Debug.Log($"Failed setting cubeCount. Current line is {modifLine}");
                        }

                        Debug.Log($"Set cubeCount to {cubeCount}");
                        continue;
                    }
                    else if(parts[0].ToLower().Equals("renderstyle"))
                    {
                        int renderStyle = -1;
                        // Unlike the numeric keys, parts[1] here sits outside an inner try, so a
                        // line with no value goes to the outer catch and stops reading the rest of
                        // the file.
                        if (parts[1].Trim().ToLower().Equals("points"))
                        {
                            renderStyle = 0;
                        }
                        else if (parts[1].Trim().ToLower().Equals("lines"))
                        {
                            renderStyle = 1;
                        }
                        else if (parts[1].Trim().ToLower().Equals("cubes"))
                        {
                            renderStyle = 2;
                        }

                        if (renderStyle > -1)
                        {
                            mat = materialOptions[renderStyle];
                            Debug.Log($"Set renderStyle to {materialOptions[renderStyle].name}");
                        }
                        else
                        {
                            // Unknown style names fall back to the first material.
                            mat = materialOptions[0];
                            Debug.Log($"Failed setting render style. Current line is {modifLine}");
                        }

                        continue;
                    }
                    else if(parts[0].ToLower().Equals("antialiasing"))
                    {
                        try
                        {
                            // The value is rounded up to a supported sample count: 3 becomes 4,
                            // and 5, 6 or 7 become 8.
                            int value = Mathf.Clamp(int.Parse(parts[1]), 1, 8);
                            if(value == 1)
                            {
                                QualitySettings.antiAliasing = value;
                            }
                            else if(value == 2)
                            {
                                QualitySettings.antiAliasing = value;
                            }
                            else if(value <= 4)
                            {
                                QualitySettings.antiAliasing = 4;
                            }
                            else
                            {
                                QualitySettings.antiAliasing = 8;
                            }
                        }
                        catch(System.Exception e)
                        {
                            Debug.Log($"Failed setting anti-aliasing. Current line is {modifLine}");
                        }

                        Debug.Log($"Set antialiasing to {QualitySettings.antiAliasing}");
                    }
                    else if(parts[0].ToLower().Equals("controllerforce"))
                    {
                        try
                        {
                            // Invariant culture makes "0.5" parse the same on every system locale;
                            // values are clamped to the slider ranges above.
                            controllerForce = Mathf.Clamp(float.Parse(parts[1], CultureInfo.InvariantCulture), 0, 200);
                        }
                        catch(System.Exception e)
                        {
                            Debug.Log($"Failed setting controllerForce. Current line is {modifLine}");
                        }

                        Debug.Log($"Set controllerForce to {controllerForce}");
                    }
                    else if(parts[0].ToLower().Equals("dispersiondistance"))
                    {
                        try
                        {
                            dispersionDistance = Mathf.Clamp(float.Parse(parts[1], CultureInfo.InvariantCulture), 0, 1);
                        }
                        catch(System.Exception e)
                        {
                            Debug.Log($"Failed setting dispersionDistance. Current line is {modifLine}");
                        }

                        Debug.Log($"Set dispersionDistance to {dispersionDistance}");
                    }
                    else if(parts[0].ToLower().Equals("dispersionfactor"))
                    {
                        try
                        {
                            dispersionFactor = Mathf.Clamp(float.Parse(parts[1], CultureInfo.InvariantCulture), -1, 1);
                        }
                        catch(System.Exception e)
                        {
                            Debug.Log($"Failed setting dispersionFactor. Current line is {modifLine}");
                        }

                        Debug.Log($"Set dispersionFactor to {dispersionFactor}");
                    }
                    else if(parts[0].ToLower().Equals("dampening"))
                    {
                        try
                        {
                            dampening = Mathf.Clamp(float.Parse(parts[1], CultureInfo.InvariantCulture), 0, 0.01f);
                        }
                        catch(System.Exception e)
                        {
                            Debug.Log($"Failed setting dampening. Current line is {modifLine}");
                        }

                        Debug.Log($"Set dampening to {dampening}");
                    }
                    else if(parts[0].ToLower().Equals("maxvelocity"))
                    {
                        try
                        {
                            maxVelocity = Mathf.Clamp(float.Parse(parts[1], CultureInfo.InvariantCulture), 0, 10);
                        }
                        catch(System.Exception e)
                        {
                            Debug.Log($"Failed setting maxVelocity. Current line is {modifLine}");
                        }

                        Debug.Log($"Set maxVelocity to {maxVelocity}");
                    }
                    else if(parts[0].ToLower().Equals("mincharge"))
                    {
                        try
                        {
                            minCharge = Mathf.Clamp(float.Parse(parts[1], CultureInfo.InvariantCulture), 0, 10);
                        }
                        catch(System.Exception e)
                        {
                            Debug.Log($"Failed setting minCharge. Current line is {modifLine}");
                        }

                        Debug.Log($"Set minCharge to {minCharge}");
                    }
                    else if(parts[0].ToLower().Equals("maxcharge"))
                    {
                        try
                        {
                            maxCharge = Mathf.Clamp(float.Parse(parts[1], CultureInfo.InvariantCulture), 0, 10);
                        }
                        catch(System.Exception e)
                        {
                            Debug.Log($"Failed setting maxCharge. Current line is {modifLine}");
                        }

                        Debug.Log($"Set maxCharge to {maxCharge}");
                    }
                    else if(parts[0].ToLower().Equals("shadowstrength"))
                    {
                        try
                        {
                            shadowStrength = Mathf.Clamp(float.Parse(parts[1], CultureInfo.InvariantCulture), 0, 1);
                        }
                        catch(System.Exception e)
                        {
                            Debug.Log($"Failed setting shadowStrength. Current line is {modifLine}");
                        }

                        Debug.Log($"Set shadowStrength to {shadowStrength}");
                    }
                    else if(parts[0].ToLower().Equals("minbrightness"))
                    {
                        try
                        {
                            minBrightness = Mathf.Clamp(float.Parse(parts[1], CultureInfo.InvariantCulture), 0, 1);
                        }
                        catch(System.Exception e)
                        {
                            Debug.Log($"Failed setting minBrightness. Current line is {modifLine}");
                        }

                        Debug.Log($"Set minBrightness to {minBrightness}");
                    }
                    else if(parts[0].ToLower().Equals("lightradius"))
                    {
                        try
                        {
                            // Lower bound of 0.1 is higher than the slider's 0, so a file value of
                            // 0 becomes 0.1.
                            lightRadius = Mathf.Clamp(float.Parse(parts[1], CultureInfo.InvariantCulture), 0.1f, 5);
                        }
                        catch(System.Exception e)
                        {
                            Debug.Log($"Failed setting lightRadius. Current line is {modifLine}");
                        }

                        Debug.Log($"Set lightRadius to {lightRadius}");
                    }
                    else if(parts[0].ToLower().Equals("minsize"))
                    {
                        try
                        {
                            minSize = Mathf.Clamp(float.Parse(parts[1], CultureInfo.InvariantCulture), 0, 0.1f);
                        }
                        catch(System.Exception e)
                        {
                            Debug.Log($"Failed setting minSize. Current line is {modifLine}");
                        }

                        Debug.Log($"Set minSize to {minSize}");
                    }
                    else if(parts[0].ToLower().Equals("maxsize"))
                    {
                        try
                        {
                            maxSize = Mathf.Clamp(float.Parse(parts[1], CultureInfo.InvariantCulture), 0, 0.1f);
                        }
                        catch(System.Exception e)
                        {
                            Debug.Log($"Failed setting maxSize. Current line is {modifLine}");
                        }

                        Debug.Log($"Set maxSize to {maxSize}");
                    }
                    else if(parts[0].ToLower().Equals("maxsizedistance"))
                    {
                        try
                        {
                            // Also clamped to at least 0.1, above the slider's lower bound of 0.
                            maxSizeDistance = Mathf.Clamp(float.Parse(parts[1], CultureInfo.InvariantCulture), 0.1f, 5);
                        }
                        catch(System.Exception e)
                        {
                            Debug.Log($"Failed setting maxSizeDistance. Current line is {modifLine}");
                        }

                        Debug.Log($"Set maxSizeDistance to {maxSizeDistance}");
                    }
                    else
                    {
                        // Keys are matched case-insensitively; anything unmatched is only logged
                        // and skipped.
                        Debug.Log($"Found unusual pieces[0] value of {parts[0]}, line is {modifLine}");
                    }
                }

                reader.Close();
            }
        }
        catch(System.Exception e)
        {
            // Any exception not caught per key, such as a missing file, ends loading here, keeping
            // every setting read before it.
            Debug.Log($"Encountered exception during loading {Application.dataPath}/userprefs.txt: {e.Message}");
            return;
        }

        Debug.Log("Successfully read userprefs.txt");
    }
    
    private void Update()
    {
        // Trims the list from the front whenever cubeCount is lowered below its size, so a later
        // Reset uploads only that many records.
        ClearOldCubes();

        // Either controller's Menu press restarts the simulation from the stored starting layout.
        if (ViveInput.Right.Buttons.Menu.Equals(ButtonState.PressDown) || ViveInput.Left.Buttons.Menu.Equals(ButtonState.PressDown))
        {
            Reset();
        }
    }

    private void CreateBuffer()
    {
        for (int i = 0; i < cubeCount; i++)
        {
            CubeData item = new CubeData();
            // Starts each cube inside a sphere of radius 0.5 centred 1.2 units above the origin.
            Vector3 pos = new Vector3(0, 1.2f, 0) + Random.insideUnitSphere * 0.5f;

            item.position = pos;
            item.scale = Vector3.one * Random.Range(0.001f, 0.002f);
            item.color = Color.Lerp(Color.cyan, Color.magenta, Random.Range(0f, 1f));
            // A tiny velocity pointing at the world origin: a cube at (0, 1.2, 0) starts with (0,
            // -0.00012, 0).
            item.velocity = -item.position * 0.0001f;
            // Each cube draws its own mass between minCharge and maxCharge.
            item.mass = Random.Range(minCharge, maxCharge);

            cubes.Add(item);
        }

        // Upload must come before both bindings so the kernel and material see the filled buffer
        // from the first frame.
        cubeBuffer.SetData(cubes.ToArray());
        compute.SetBuffer(CSKernel, "outputBuffer", cubeBuffer);
        mat.SetBuffer("bufferPoints", cubeBuffer);
    }

    private void Reset()
    {
        // Overwrites whatever the kernel has written with the starting records; if the list is now
        // shorter than the buffer, only that many leading elements are replaced.
        cubeBuffer.SetData(cubes.ToArray());
    }

    private void ClearOldCubes()
    {
        while(cubes.Count > cubeCount)
        {
            cubes.RemoveAt(0);
        }
    }
    
    /// <summary>
    /// Runs after a camera renders, so simulation steps are tied to rendering rather than Update.
    /// </summary>
    private void OnRenderObject()
    {
        SetControllerData();
        SetPhysicsData();
        SetVisualData();
        // Receives StaticFPS.frameRate, a shared static field that starts at 90.
        compute.SetFloat("timePerFrame", StaticFPS.frameRate);

        // Launches 20×20×20 = 8000 thread groups; the threads per group are set in the kernel, and
        // their product has to cover cubeCount.
        compute.Dispatch(CSKernel, 20, 20, 20);
        mat.SetPass(0);
        // One vertex per buffer element; the material reads positions from bufferPoints rather
        // than from a mesh.
        Graphics.DrawProcedural(MeshTopology.Points, cubeBuffer.count);
    }

    private void SetControllerData()
    {
        //Set right controller data
        compute.SetVector("controllerPositionR", new Vector4(rightSpawner.position.x, rightSpawner.position.y, rightSpawner.position.z));
        compute.SetVector("controllerVelocityR", new Vector4(ViveInput.Right.Velocity.x, ViveInput.Right.Velocity.y, ViveInput.Right.Velocity.z));
        // Trigger travel scales the strength, and holding grip flips and weakens it: with
        // controllerForce 50 and trigger 0.6 this sends 30, or -3 with grip held.
        compute.SetFloat("controllerMassR", (ViveInput.Right.Buttons.Grip.Equals(ButtonState.Pressed) ? -0.1f : 1f) * controllerForce * ViveInput.Right.TriggerAxis);
        // Grows from 0.01 at rest to 0.05 at full trigger.
        rightSpawner.localScale = Vector3.one * Mathf.Max(0.01f, 0.05f * ViveInput.Right.TriggerAxis);

        //Set left controller data
        compute.SetVector("controllerPositionL", new Vector4(leftSpawner.position.x, leftSpawner.position.y, leftSpawner.position.z));
        compute.SetVector("controllerVelocityL", new Vector4(ViveInput.Left.Velocity.x, ViveInput.Left.Velocity.y, ViveInput.Left.Velocity.z));
        compute.SetFloat("controllerMassL", (ViveInput.Left.Buttons.Grip.Equals(ButtonState.Pressed) ? -0.1f : 1f) * controllerForce * ViveInput.Left.TriggerAxis);
        leftSpawner.localScale = Vector3.one * Mathf.Max(0.01f, 0.05f * ViveInput.Left.TriggerAxis);

        //Set HMD data
        compute.SetVector("controllerPositionH", new Vector4(ViveInput.HMD.Position.x, ViveInput.HMD.Position.y, ViveInput.HMD.Position.z));
        // The headset position is still sent, but with zero mass.
        compute.SetFloat("controllerMassH", 0);
    }

    private void SetPhysicsData()
    {
        compute.SetFloat("dispersionDistance", dispersionDistance);
        compute.SetFloat("dispersionFactor", dispersionFactor);
        // Sent inverted, so the default 0.005 reaches the shader as 0.995.
        compute.SetFloat("dampening", 1f - dampening);
        compute.SetFloat("maxVelocity", maxVelocity);
        compute.SetFloat("maxForce", maxForce);
    }

    private void SetVisualData()
    {
        // Shadow strength goes to the drawing material; the other visual values go to the compute
        // shader.
        mat.SetFloat("_ShadowStrength", shadowStrength);
        compute.SetFloat("minBrightness", minBrightness);
        compute.SetFloat("lightRadius", lightRadius);
        compute.SetFloat("minSize", minSize);
        compute.SetFloat("maxSize", maxSize);
        compute.SetFloat("maxSizeDistance", maxSizeDistance);
    }

    private void OnDestroy()
    {
        cubeBuffer.Release();
        cubeBuffer.Dispose();
    }
}
