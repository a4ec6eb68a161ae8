/*
 * ButtonBehaviour that plays a clip on one AudioSource for press, hold and release, skipping any
 * phase whose clip is unset.
 */
using UnityEngine;

namespace ZendeVik.Mobile
{
    public class ButtonSounds : ButtonBehaviour
    {
        [SerializeField]
        private AudioSource source;

        [Space]
        [SerializeField]
        private AudioClip onClick;
        [SerializeField]
        private AudioClip onHold;
        [Space]
        [SerializeField]
        [Tooltip("Wait till the current clip has finished before replaying it on hold?")]
        private bool waitTillAudioFinishOnHold = true;
        [SerializeField]
        private AudioClip onUp;

        /// <summary>
        /// All three phases share one source, so starting a clip cuts off whatever was still
        /// playing.
        /// </summary>
        public override void OnButtonPressed(Button button)
        {
            base.OnButtonPressed(button);

            if (onClick == null)
                return;

            source.clip = onClick;
            source.Play();
        }

        public override void OnButtonHeld(Button button)
        {
            base.OnButtonHeld(button);

            if (onHold == null)
                return;

            // Hold is relayed every frame, so without this wait the hold clip would restart each
            // frame. With it, the clip repeats only after finishing, and it also waits out a click
            // clip that is still playing.
            if (source.isPlaying == true && waitTillAudioFinishOnHold == true)
                return;

            source.clip = onHold;
            source.Play();
        }

        public override void OnButtonUp(Button button)
        {
            base.OnButtonUp(button);

            if (onUp == null)
                return;

            source.clip = onUp;
            source.Play();
        }
    }
}
