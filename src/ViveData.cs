/*
 * Holds one static ChaperoneData field that the whole program can reach.
 */
using UnityEngine;
using Valve.VR;

public class ViveData
{
    public static ChaperoneData Chaperone;
}
