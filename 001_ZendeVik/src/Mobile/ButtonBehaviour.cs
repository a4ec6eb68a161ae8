using UnityEngine;

namespace ZendeVik.Mobile
{
    /// <summary>
    /// Base for add-ons that react to a Button. Overrides of Awake must call base.Awake, or the
    /// behaviour never registers.
    /// </summary>
    public class ButtonBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
            // The parent is searched first, then children. If neither has a Button, the next line
            // throws.
            Button parentButton = GetComponentInParent<Button>() != null ? GetComponentInParent<Button>() : GetComponentInChildren<Button>();
            parentButton.RegisterListner(this);
        }

        /// <summary>
        /// Called when the <paramref name="button"/> that the <see cref="ButtonBehaviour"/> is registered to, is performed
        /// </summary>
        /// <param name="button"></param>
        public virtual void OnButtonPressed(Button button)
        {
        }

        /// <summary>
        /// Called while the <paramref name="button"/> that the <see cref="ButtonBehaviour"/> is registered to, is held
        /// </summary>
        /// <param name="button"></param>
        public virtual void OnButtonHeld(Button button)
        {
        }

        /// <summary>
        /// Called when the <paramref name="button"/> that the <see cref="ButtonBehaviour"/> is registered to, is let go
        /// </summary>
        /// <param name="button"></param>
        public virtual void OnButtonUp(Button button)
        {
        }
    }
}
