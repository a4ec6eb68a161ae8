/*
 * Touch button that turns pointer down and up into UnityEvents, tints its Image through timed
 * colour lerps and forwards press, hold and release to every registered ButtonBehaviour. A press
 * runs OnPointerDown, then onFingerDown, then HandleFingerDown; when its tint lerp completes it
 * starts HandleFingerHeld, which adds a per-frame Updater that relays the hold until release. A
 * release runs OnPointerUp, then onFingerUp, then HandleFingerUp. HasLetGo and CanBePressed are
 * the shared state that gates these steps, and IsInteractable decides the resting colour.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZendeVik.Mobile
{
    public class Button : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// False from press until release. OnPointerUp ignores releases while it is true, and the
        /// hold loop stops once it turns true.
        /// </summary>
        private bool HasLetGo { get; set; }
        /// <summary>
        /// Gate for OnPointerDown. It is cleared on each press and restored only when the release
        /// tint completes or SetInteractable is called.
        /// </summary>
        private bool CanBePressed { get; set; }
        private bool IsInteractable { get; set; } = true;

        [SerializeField]
        [Tooltip("The Image to perform effects on.")]
        private Image targetGraphics;

        [Space]
        [SerializeField]
        [Tooltip("The colour to set the target graphic to when it's not interactable.")]
        private Color inactiveColour = Color.gray;
        [SerializeField]
        [Tooltip("The colour to set the target graphic to when the button is down.")]
        private Color onDownColour = Color.gray;
        [SerializeField]
        [Tooltip("The colour to set the target graphic to when the button is held.")]
        private Color onHeldColour = Color.gray;
        [SerializeField]
        [Tooltip("The colour to set the target graphic to when the button is up.")]
        private Color onUpColour = Color.white;

        [Space]
        [SerializeField]
        [Tooltip("The speed colours change at.")]
        private float colourLerpSpeed = 14;
        [SerializeField]
        [Tooltip("Lerp the colours instead of instantly changing it?")]
        private bool lerpColourOnHold = true;

        [Space]
        [SerializeField]
        [Tooltip("Called when the button is pressed down.")]
        private UnityEvent onFingerDown;
        [SerializeField]
        [Tooltip("Called while the button is held down.")]
        private UnityEvent onFingerHeld;
        [SerializeField]
        [Tooltip("Called when the button is let go.")]
        private UnityEvent onFingerUp;

        /// <summary>
        /// Filled by RegisterListner; each relay walks the list in registration order.
        /// </summary>
        private readonly System.Collections.Generic.List<ButtonBehaviour> buttonBehaviours = new System.Collections.Generic.List<ButtonBehaviour>();

        private void Awake()
        {
            HasLetGo = true;
            CanBePressed = true;

            // The internal handlers are hooked onto the serialized events, so Inspector listeners
            // and these handlers run from the same Invoke. This relies on both events being
            // non-null when Awake runs.
            onFingerDown.AddListener(HandleFingerDown);
            onFingerUp.AddListener(HandleFingerUp);
        }

        private void HandleFingerDown()
        {
            RelayClickToBehaviours();

            // This blocks another press until the release tint finishes, when HandleFingerUp sets
            // CanBePressed back to whether the button is interactable.
            CanBePressed = false;
            HasLetGo = false;

            // The hold phase starts only after this down tint completes, so how quickly the hold
            // begins depends on colourLerpSpeed.
            ZendeVik.Utilities.GameHelper.Lerp(targetGraphics.color, onDownColour, colourLerpSpeed, // Lerp variables
                (col) =>
                {
                    targetGraphics.color = col;
                },// On change
                HandleFingerHeld); // On completed
        }

        private void HandleFingerHeld()
        {
            if (lerpColourOnHold == true)
            {
                // The run-until condition returns HasLetGo, so this tint keeps going until
                // release.
                ZendeVik.Utilities.GameHelper.Lerp(targetGraphics.color, onHeldColour, colourLerpSpeed, // Lerp variables
                    (col) =>
                    {
                        targetGraphics.color = col;
                    },// On change
                    null, // onCompleted
                    () => HasLetGo); // Run Until...
            }
            else
            {
                targetGraphics.color = onHeldColour;
            }

            // Each frame this relays the hold to the behaviours and to onFingerHeld. It removes
            // itself once the finger is lifted or CanBePressed has been reset, for example by
            // SetInteractable(true) during a hold.
            ZendeVik.Utilities.Updater.Create((index) =>
            {
                if (HasLetGo == true || CanBePressed == true)
                {
                    ZendeVik.Utilities.Updater.Remove(index);
                    return;
                }

                RelayHeldToAllBehaviours();
                onFingerHeld?.Invoke();
            }, null, ZendeVik.Utilities.Updater.PersistanceType.None, ZendeVik.Utilities.Updater.UpdateType.Normal);
        }

        private void HandleFingerUp()
        {
            RelayUpToAllBehaviours();

            HasLetGo = true;
            // CanBePressed is restored only when this tint finishes, so a new press during the
            // fade is ignored. If the button was made non-interactable, it stays locked.
            ZendeVik.Utilities.GameHelper.Lerp(targetGraphics.color, IsInteractable ? onUpColour : inactiveColour, colourLerpSpeed, // Lerp variables
                (col) =>
            {
                targetGraphics.color = col;
            },// On change
            () => CanBePressed = IsInteractable); // On completed
        }

        private void RelayClickToBehaviours()
        {
            foreach (ButtonBehaviour b in buttonBehaviours)
                b.OnButtonPressed(this);
        }
        private void RelayHeldToAllBehaviours()
        {
            foreach (ButtonBehaviour b in buttonBehaviours)
                b.OnButtonHeld(this);
        }
        private void RelayUpToAllBehaviours()
        {
            foreach (ButtonBehaviour b in buttonBehaviours)
                b.OnButtonUp(this);
        }

        /// <summary>
        /// Set's the <see cref="targetGraphics"/> to either the given button's <see cref="inactiveColour"/> or the <see cref="onUpColour"/>
        /// </summary>
        /// <param name="state"></param>
        public void SetInteractable(bool state)
        {
            // Writes CanBePressed directly, so enabling the button mid-hold both ends the hold
            // loop and lets a new press through before release.
            CanBePressed = state;
            IsInteractable = state;

            if (state == false)// if the state is false
            {
                ZendeVik.Utilities.GameHelper.Lerp(targetGraphics.color, inactiveColour, colourLerpSpeed, // Lerp variables
                (col) =>
                {
                    targetGraphics.color = col;
                });// On change
            }
            else
            {
                ZendeVik.Utilities.GameHelper.Lerp(targetGraphics.color, onUpColour, colourLerpSpeed, // Lerp variables
                (col) =>
                {
                    targetGraphics.color = col;
                });// On change
            }
        }

        /// <summary>
        /// Register the given <see cref="ButtonBehaviour"/> to this button
        /// </summary>
        /// <param name="button"></param>
        public void RegisterListner(ButtonBehaviour button)
        {
            buttonBehaviours.Add(button);
        }

        /// <summary>
        /// Ignored while CanBePressed is false, so a second press needs the previous release fade
        /// to have finished.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (CanBePressed == false)
                return;

            onFingerDown?.Invoke();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // Drops a release that has no matching accepted press, such as the release of a press
            // that was ignored.
            if (HasLetGo == true)
                return;

            onFingerUp?.Invoke();
        }
    }
}
