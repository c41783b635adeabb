/*
 * Keeps a reflection probe at the headset while its box centre stays at world (0, 2.5, 0) when the
 * probe is unrotated.
 */
using UnityEngine;

public class ReflectionProbeFollow : MonoBehaviour
{
    ReflectionProbe probe;

    private void Start()
    {
        probe = GetComponent<ReflectionProbe>();
    }

    private void Update()
    {
        probe.transform.position = ViveInput.HMD.Position;
        // Centre is relative to the probe, so subtracting the headset position cancels the move
        // made on the line above.
        probe.center = new Vector3(0, 2.5f, 0) - ViveInput.HMD.Position;
    }
}
