/*
 * Trigger volume that reports the player entering or leaving to subclasses through OnZoneEnter and
 * OnZoneExit, both of which do nothing by default.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class Zone : MonoBehaviour
{
    private void Start()
    {
        // The trigger is created at runtime; the kinematic Rigidbody lets it receive trigger
        // events without being moved by physics.
        gameObject.AddComponent<BoxCollider>().isTrigger = true;
    }

    private void OnValidate()
    {
        GetComponent<Rigidbody>().isKinematic = true;
    }

    protected virtual void OnZoneEnter(PlayerControlModule player) { }

    protected virtual void OnZoneExit(PlayerControlModule player) { }

    private void OnTriggerEnter(Collider other)
    {
        // Searching the parents lets a collider on a child of the player still count.
        PlayerControlModule player = other
            .GetComponentInParent<PlayerControlModule>();

        if (player != null)
        {
            OnZoneEnter(player);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        PlayerControlModule player = other
            .GetComponentInParent<PlayerControlModule>();

        if (player != null)
        {
            OnZoneExit(player);
        }
    }
}
