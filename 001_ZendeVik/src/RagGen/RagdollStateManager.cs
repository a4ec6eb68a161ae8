/*
 * Moves the ragdoll between standing, falling and dead based on its root rigidbody's vertical
 * velocity. On each change it plays animator states and changes the power mode and strength on
 * every bone. While dead, Update does nothing. A fall weakens the bones until the recovery timer
 * runs out; the ragdoll then stands again with the default profile's strength.
 */
using UnityEngine;

namespace ZendeVik.RagGen
{
    public class RagdollStateManager : MonoBehaviour
    {
        public enum State
        {
            Standing,
            Falling,
            Dead
        }

        public State RagdollState { get; private set; }
        public Ragdoll Ragdoll
        {
            get; private set;
        }

        /// <summary>
        /// Seconds counted down during a fall; reset to 4 when standing again.
        /// </summary>
        float recoveryTime = 4;

        private void Awake()
        {
            Ragdoll = GetComponent<Ragdoll>();
        }

        private void Update()
        {
            if (RagdollState == State.Dead) return;

            // Falling faster than 2 units per second counts as a fall; during a fall, a slower or
            // zero downward speed counts toward recovery.
            if (Ragdoll.PhysicsBody.velocity.y <= -2f)
            {
                Ragdoll.RagdollAnimator.Animator.Play("Skelly_Fall");
                // SetState ignores repeats, so the bone settings change only on entering Falling.
                SetState(State.Falling);
            }
            else if (Ragdoll.PhysicsBody.velocity.y <= 0 && RagdollState == State.Falling)
            {
                if(recoveryTime <= 0)
                {
                    // Reached once the timer has dropped to zero or below while the ragdoll is
                    // falling and not rising.
                    Ragdoll.RagdollAnimator.Animator.Play("Skelly_Getup");
                    SetState(State.Standing);
                    recoveryTime = 4;
                }
                else
                {
                    if (RagdollState == State.Falling)
                    {
                        // Overrides the 0.005 set on entering Falling, holding strength at zero
                        // for the whole countdown.
                        SetStrength(0f);
                    }
                    // The timer only runs during a fall while the vertical speed is at or below
                    // zero; rising does not reset it.
                    recoveryTime -= Time.deltaTime;
                }
            }
        }

        public void SetState(State state)
        {
            // A repeated state is a no-op, so the per-bone loops run only on a real change.
            if (RagdollState == state) return;

            RagdollState = state;
            switch (state)
            {
                case State.Dead:
                    SetPowerLevel(Bone.Power.Unpowered);
                    break;
                case State.Falling:
                    SetPowerLevel(Bone.Power.Powered);
                    SetStrength(0.005f);
                    break;
                case State.Standing:
                    // Restores the default profile's alpha (0.25 for a generated default).
                    SetStrength(Ragdoll.DefaultBoneProfile.alpha);
                    SetPowerLevel(Bone.Power.Powered);
                    break;
            }
        }

        private void SetPowerLevel(Bone.Power power)
        {
            foreach(Bone bone in Ragdoll.Bones)
            {
                bone.SetPowerLevel(power);
            }
        }

        private void SetStrength(float strength = 1f)
        {
            foreach(Bone bone in Ragdoll.Bones)
            {
                bone.SetStrength(strength);
            }
        }
    }
}
