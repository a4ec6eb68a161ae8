/*
 * Each frame, an update callback registered on start turns the object to face the player,
 * optionally half a turn further about its vertical axis.
 */
using ZendeVik.Utilities;
using UnityEngine;

public class Billboard : MonoBehaviour
{
    [SerializeField] private bool invertAxis = true;

    private void Start() { Updater.Create(OnUpdate); }

    private void OnUpdate(int index)
    {
        // A destroyed billboard takes its update off the Updater.
        if (this == null) { Updater.Remove(index); return; }
        transform.LookAt(PlayerControlModule.instance.transform);
        // Keeps only the yaw from LookAt, plus the optional 180 degrees, and zeroes pitch so the
        // object stays upright.
        transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y + (invertAxis ? 180 : 0),
            transform.localEulerAngles.z);
    }
}
