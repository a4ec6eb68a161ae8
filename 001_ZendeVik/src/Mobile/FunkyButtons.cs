/*
 * Three ButtonBehaviour animations. FlashyButton and JumpyButton override Awake without calling
 * the base, so they never register with a Button and loop on their own from Awake: one moves a
 * flash transform between two positions, and the other pulses a transform's scale. PopingButton
 * does register; it scales its target to popSize on press and back to its Awake-time scale on
 * release.
 */
using UnityEngine;

namespace ZendeVik.Mobile
{
    public class FlashyButton : ButtonBehaviour
    {
        [SerializeField]
        private float speed = 14;
        /// <summary>
        /// Passed to Task.Delay, so it is the number of milliseconds waited before each leg; 1
        /// means one millisecond.
        /// </summary>
        [SerializeField]
        private int delay = 1;

        [Space]
        [SerializeField]
        private Transform flash;

        [Space]
        [SerializeField]
        private bool lerpBack;

        [SerializeField]
        private bool invertFlashOnBack;

        [Space]
        public Vector3 start;
        public Vector3 end;

        protected override void Awake()
        {
            ToEnd();
        }

        /// <summary>
        /// When invertFlashOnBack is set, each leg mirrors the z rotation, so the flash faces
        /// opposite ways going and coming back.
        /// </summary>
        private async void ToEnd()
        {
            if (invertFlashOnBack == true)
                flash.localEulerAngles = new Vector3(flash.localEulerAngles.x, flash.localEulerAngles.y, -flash.localEulerAngles.z);

            await System.Threading.Tasks.Task.Delay(delay);

            ZendeVik.Utilities.GameHelper.MoveTowards(flash, end, speed, true, () =>
             {
                 // Either returns along the same path, or snaps back to start and repeats for a
                 // one-way sweep. No condition in this class stops the loop.
                 if (lerpBack == true)
                     ToStart();
                 else
                 {
                     flash.localPosition = start;
                     ToEnd();
                 }
             });
        }

        private async void ToStart()
        {
            if (invertFlashOnBack == true)
                flash.localEulerAngles = new Vector3(flash.localEulerAngles.x, flash.localEulerAngles.y, -flash.localEulerAngles.z);

            await System.Threading.Tasks.Task.Delay(delay);
            ZendeVik.Utilities.GameHelper.MoveTowards(flash, start, speed, true, ToEnd);
        }
    }

    public class JumpyButton : ButtonBehaviour
    {
        [SerializeField]
        private Transform jumpImage;

        [Space]
        [SerializeField]
        private float jumpSpeed = 14;
        [SerializeField]
        private float falldownSpeed = 14;

        [Space]
        [SerializeField]
        private Vector3 jumpScale = Vector3.zero;
        [SerializeField]
        private Vector3 fallScale = Vector3.zero;

        protected override void Awake()
        {
            Jump();
        }

        private void Jump()
        {
            // Steps the scale towards jumpScale each frame at jumpSpeed units per second.
            // MoveTowards lands exactly on the target, so the equality check fires and hands over
            // to Fall, which in turn starts Jump again.
            ZendeVik.Utilities.Updater.Create((index) =>
            {
                if (jumpImage.localScale == jumpScale)
                {
                    Fall();
                    ZendeVik.Utilities.Updater.Remove(index);
                    return;
                }

                jumpImage.localScale = Vector3.MoveTowards(jumpImage.localScale, jumpScale, jumpSpeed * Time.deltaTime);
            }, null, ZendeVik.Utilities.Updater.PersistanceType.None, ZendeVik.Utilities.Updater.UpdateType.Normal);
        }

        private void Fall()
        {
            ZendeVik.Utilities.Updater.Create((index) =>
            {
                if (jumpImage.localScale == fallScale)
                {
                    Jump();
                    ZendeVik.Utilities.Updater.Remove(index);
                    return;
                }

                jumpImage.localScale = Vector3.MoveTowards(jumpImage.localScale, fallScale, falldownSpeed * Time.deltaTime);
            }, null, ZendeVik.Utilities.Updater.PersistanceType.None, ZendeVik.Utilities.Updater.UpdateType.Normal);
        }
    }

    public class PopingButton : ButtonBehaviour
    {
        [SerializeField]
        private Transform target;

        [Space]
        [SerializeField]
        private float popSpeed = 14;
        [Space]
        [SerializeField]
        private Vector3 popSize = Vector3.zero;

        private Vector3 normalSize = Vector3.zero;

        protected override void Awake()
        {
            // Captured before base.Awake so the release animation has the scale set in the scene
            // to return to.
            normalSize = target.localScale;

            base.Awake();
        }

        public override void OnButtonPressed(Button button)
        {
            base.OnButtonPressed(button);

            // The setter callback writes each step back, because the start value is a copy of the
            // scale struct.
            ZendeVik.Utilities.GameHelper.MoveTowards(target.localScale, popSize, popSpeed, (v3) => target.localScale = v3);
        }

        public override void OnButtonUp(Button button)
        {
            base.OnButtonUp(button);

            ZendeVik.Utilities.GameHelper.MoveTowards(target.localScale, normalSize, popSpeed, (v3) => target.localScale = v3);
        }
    }
}
