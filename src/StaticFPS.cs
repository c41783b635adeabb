/*
 * Holds a shared static frame rate, starting at 90, that MakeCubes passes to its compute shader.
 */
using UnityEngine;

public class StaticFPS : MonoBehaviour
{
    public static float frameRate = 90;

    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
