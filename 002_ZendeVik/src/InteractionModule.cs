/*
 * Each frame while the player is not locked, casts a 3-unit ray along the view to find an
 * Interactable. It tints the crosshair and sets the prompt by whether that object can be used, and
 * calls the object's interaction on the interact key. Grab and Drop move a held object onto an
 * anchor and back to the scene root.
 */
using UnityEngine;

public class InteractionModule : MonoBehaviour
{
    [SerializeField] private Transform _grabAnchor;
    private Interactable currentlyHeld;

    public PlayerControlModule PlayerControlModule { get; private set; }

    private void Awake() { PlayerControlModule = GetComponent<PlayerControlModule>(); }

    private void Update()
    {
        if (PlayerControlModule.IsLocked)
            return;

        var interactable = GetInteractable();
        var canInteract = interactable != null && interactable.CanInteract(PlayerControlModule);
        // Example: no target gives white; a target that refuses gives its canNotInteractColour.
        PlayerControlModule.UIModule.crosshair.color =
            interactable == null ? Color.white : canInteract ? interactable.canInteractColour : interactable.canNotInteractColour;

        // The prompt is empty unless interaction is possible; key placeholders are filled from the
        // control scheme.
        PlayerControlModule.UIModule.crosshairText.text = !canInteract
            ? string.Empty
            : GameManager.GetControlKeys(PlayerControlModule.UIModule.crosshairString);

        if (Input.GetKeyDown(PlayerControlModule.controlScheme.interact) && canInteract)
            interactable.OnInteract(PlayerControlModule);
    }

    public void Grab(Interactable target)
    {
        // Kinematic, so physics stops moving the object while it rides on the anchor.
        if (target.rb != null)
            target.rb.isKinematic = true;

        target.transform.SetParent(_grabAnchor);
        // Zero local position and rotation after parenting, so the target sits on the anchor.
        target.transform.localPosition = Vector3.zero;
        target.transform.localRotation = Quaternion.identity;
        currentlyHeld = target;
    }

    /// <summary>
    /// Needs an object held since Grab; it is unparented and physics resumes.
    /// </summary>
    public void Drop()
    {
        if (currentlyHeld.rb != null)
            currentlyHeld.rb.isKinematic = false;

        currentlyHeld.transform.SetParent(null);
        currentlyHeld = null;
    }

    private Interactable GetInteractable()
    {
        // Ignores triggers. GetComponentInParent finds the Interactable even when the hit lands on
        // a child collider.
        if (Physics.Raycast(PlayerControlModule.view.transform.position, PlayerControlModule.view.transform.forward, out var hit, 3f,
                                 Physics.AllLayers, QueryTriggerInteraction.Ignore))
            return hit.collider.GetComponentInParent<Interactable>();

        return null;
    }
}
