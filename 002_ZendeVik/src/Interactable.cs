/*
 * Base component that caches its object's Rigidbody in Awake and offers interaction checks that
 * return true unless a subclass overrides them.
 */
using UnityEngine;

public class Interactable : MonoBehaviour
{
    [HideInInspector]
    public Rigidbody rb;

    void Awake()
    {
        // rb is null when this GameObject has no Rigidbody.
        rb = GetComponent<Rigidbody>();
    }

    public virtual bool CanInteract(PlayerControlModule player)
    {
        return true;
    }

    public virtual bool OnInteract(PlayerControlModule player)
    {
        return true;
    }

    public Color canInteractColour = Color.green;
    public Color canNotInteractColour = Color.red;

}
