/*
 * Drives the simulated bones toward the animated pose. LateUpdate samples each bone's animated
 * pose after the Animator has run. FixedUpdate then updates velocities, applies the matching
 * chosen by each bone's profile, and stores the sample as the previous pose. Start forces one
 * animator evaluation, samples the pose, seeds the previous poses with it and snaps every body
 * onto its target, so matching starts from an aligned state. It relies on Ragdoll having found and
 * initialized Bones.
 */
using UnityEngine;

namespace ZendeVik.RagGen
{
    [RequireComponent(typeof(Ragdoll))]
    public sealed class RagdollAnimator : MonoBehaviour
    {
        public Ragdoll Ragdoll
        {
            get; set;
        }
        public Animator Animator { get; private set; }
        public Transform CollisionRoot { get; private set; }

        private RuntimeAnimatorController defaultController;

        private void Awake()
        {
            Ragdoll = GetComponent<Ragdoll>();
            Animator = Ragdoll.AnimatedMesh.GetComponent<Animator>();
            // Takes the first ConfigurableJoint found on this object or its children as the
            // collision root; this throws if there is none.
            CollisionRoot = GetComponentInChildren<ConfigurableJoint>().transform;
        }

        private void OnEnable()
        {
            // Moves every body onto its target with zero velocity each time the component is
            // enabled; Start repeats this after the first sample.
            SnapToTargetPose();
        }

        private void Start()
        {
            // Update(0) evaluates the current pose without advancing time, so the target
            // transforms hold valid values before the first sample.
            ForceAnimatorUpdate();
            ReadNextFrame();
            // Previous equals current here, so the first velocity calculation compares two
            // identical poses.
            UpdateAllPreviousPose();
            SnapToTargetPose();
        }

        private void LateUpdate()
        {
            if (!isActiveAndEnabled) return;
            // Runs after the animation update, so the sample is this frame's animated pose.
            ReadNextFrame();
        }

        private void FixedUpdate()
        {
            if (!isActiveAndEnabled) return;
            // Uses the latest LateUpdate sample; several physics steps within one frame all reuse
            // the same pose.
            MatchAnimation();
        }

        public void LoadController(RuntimeAnimatorController controller)
        {
            // Only the first call records the original controller, so ResetController always
            // returns to the controller in place before any load.
            if(defaultController == null)
            {
                defaultController = Animator.runtimeAnimatorController;
            }

            Animator.runtimeAnimatorController = controller;
            ForceAnimatorUpdate();
        }

        public void ResetController()
        {
            // If LoadController was never called, this assigns null.
            LoadController(defaultController);
        }

        private void SnapToTargetPose()
        {
            for (int i = 0; i < Ragdoll.Bones.Length; i++)
            {
                Utilities.RagdollUtilities.SnapBoneToTarget(Ragdoll.Bones[i]);
            }
        }

        private void ReadNextFrame()
        {
            for (int i = 0; i < Ragdoll.Bones.Length; i++)
            {
                Ragdoll.Bones[i].ReadAnimation();
            }
        }


        private void MatchAnimation()
        {
            float deltaTime = Time.fixedDeltaTime;

            for (int i = 0;i < Ragdoll.Bones.Length; i++)
            {
                Bone bone = Ragdoll.Bones[i];

                // Runs before matching, comparing the current sample with the one stored at the
                // end of the previous step.
                bone.UpdateVelocity(deltaTime);

                // ignorePhysics forces kinematic matching whatever the power mode.
                if (!bone.settingsProfile.ignorePhysics)
                {
                    switch (bone.settingsProfile.power)
                    {
                        case Bone.Power.Powered:
                            Utilities.RagdollUtilities.PoweredPositionMatch(
                                bone,
                                bone.settingsProfile.alpha,
                                bone.settingsProfile.dampingRatio,
                                bone.settingsProfile.maxAcceleration,
                                deltaTime
                            );

                            Utilities.RagdollUtilities.PoweredRotationMatch(
                                bone,
                                bone.settingsProfile.alpha,
                                bone.settingsProfile.dampingRatio,
                                bone.settingsProfile.maxAcceleration,
                                deltaTime
                            );
                            break;
                        case Bone.Power.Unpowered:
                            Utilities.RagdollUtilities.UnpowerBone(bone);
                            break;
                        case Bone.Power.Kinematic:
                            Utilities.RagdollUtilities.KinematicMatch(bone);
                            break;
                        // Values outside the declared modes fall back to kinematic matching.
                        default:
                            Utilities.RagdollUtilities.KinematicMatch(bone);
                            break;
                    }
                }
                else
                {
                    Utilities.RagdollUtilities.KinematicMatch(bone);
                }

                // After this, a physics step with no new LateUpdate sample sees identical current
                // and previous poses.
                bone.UpdatePreviousPose();
            }
        }

        private void ForceAnimatorUpdate()
        {
            // Looks for the first Animator among this object's children, which need not be the one
            // on AnimatedMesh.
            Animator animatorComponent = GetComponentInChildren<Animator>();
            if (animatorComponent)
            {
                animatorComponent.Update(0);
            }
        }

        private void UpdateAllPreviousPose()
        {
            for (int i = 0; i < Ragdoll.Bones.Length; i++)
            {
                Ragdoll.Bones[i].UpdatePreviousPose();
            }
        }

        private void OnDrawGizmos()
        {
            // Skips drawing until Ragdoll has been assigned in Awake.
            if (Ragdoll?.Bones == null) return;

            for (int i = 0; i < Ragdoll.Bones.Length; i++)
            {
                if (Ragdoll.Bones[i] == null || Ragdoll.Bones[i].simulatedBone == null)
                    continue;

                // Yellow marks the sampled pose, red joins it to the simulated body, and blue
                // joins it to the target's parent, which must exist.
                Gizmos.color = Color.yellow;
                Gizmos.DrawSphere(Ragdoll.Bones[i].CurrentPose.WorldPosition, 0.03f);

                Gizmos.color = Color.red;
                Gizmos.DrawLine(Ragdoll.Bones[i].CurrentPose.WorldPosition, Ragdoll.Bones[i].simulatedBone.position);

                Gizmos.color = Color.blue;
                Gizmos.DrawLine(Ragdoll.Bones[i].CurrentPose.WorldPosition, Ragdoll.Bones[i].targetBone.parent.position);
            }
        }
    }
}
