/*
 * Pairs an animated target transform with a simulated physics transform, and tracks the animated
 * pose from one physics step to the next. Setup runs in order: SetBone (or the three-argument
 * constructor) fills the transforms, then Initialize caches the joint and rigidbody found on the
 * simulated transform. During play, ReadAnimation samples the target into CurrentPose, and
 * UpdateVelocity derives velocities from CurrentPose against PreviousPose. UpdatePreviousPose then
 * copies the current sample forward. The assigned BoneProfile picks the power mode and the
 * strength that other code reads when moving the simulated body.
 */
using UnityEngine;

namespace ZendeVik.RagGen
{
    [System.Serializable]
    public class Bone
    {
        public bool isRoot;
        public Transform targetBone;
        public Transform simulatedBone;

        public BoneProfile settingsProfile;

        public ConfigurableJoint Joint => joint;
        public Rigidbody PhysicsBody => rb;

        public RagdollBonePose CurrentPose { get; internal set; }
        public RagdollBonePose PreviousPose { get; internal set; }

        public Vector3 LinearVelocity { get; private set; }
        public Vector3 AngularVelocity { get; private set; }

        public Quaternion StartJointRotation { get; private set; }
        /// <summary>
        /// Reads targetBone directly, so targetBone must be assigned first.
        /// </summary>
        public string BoneName => targetBone.name;

        /// <summary>
        /// Both stay null until Initialize runs.
        /// </summary>
        private Rigidbody rb;
        private ConfigurableJoint joint;


        public Bone()
        {

        }

        public Bone(Transform targetBone, Transform simulatedBone, bool isRoot)
        {
            SetBone(targetBone, simulatedBone, isRoot);
        }

        public void SetBone(Transform targetBone, Transform simulatedBone, bool isRoot)
        {
            this.isRoot = isRoot;
            this.targetBone = targetBone;
            this.simulatedBone = simulatedBone;
        }

        public void LoadProfile(BoneProfile profile)
        {
            settingsProfile = profile;
        }

        /// <summary>
        /// Builds and returns a new profile from the given values, with weight left at its default
        /// of 1; settingsProfile is not changed, so the result must be passed to
        /// LoadProfile(BoneProfile) to take effect.
        /// </summary>
        public BoneProfile LoadProfile(Power power, float alpha, float dampingRatio, float maxAcceleration, bool ignorePhysics)
        {
            BoneProfile profile = BoneProfile.GenerateDefault();

            profile.power = power;
            profile.alpha = alpha;
            profile.dampingRatio = dampingRatio;
            profile.maxAcceleration = maxAcceleration;
            profile.ignorePhysics = ignorePhysics;

            return profile;
        }

        /// <summary>
        /// Writes into the profile object itself, so any other bone holding the same instance
        /// changes too; settingsProfile must be non-null.
        /// </summary>
        public void SetPowerLevel(Power power)
        {
            settingsProfile.power = power;
        }

        public void SetStrength(float strength = 1f)
        {
            settingsProfile.alpha = strength;
        }

        /// <summary>
        /// Powered drives the body toward the animation with forces and a joint drive. Unpowered
        /// zeroes the drive, leaving the body limp. Kinematic moves the body straight to the
        /// sampled pose.
        /// </summary>
        public enum Power
        {
            Powered, Unpowered, Kinematic
        }

        internal void Initialize(BoneProfile profile)
        {
            // Override profile if not assigned.
            if (settingsProfile == null)
            {
                settingsProfile = profile;
            }

            // The simulated transform must carry a ConfigurableJoint and a Rigidbody; later
            // matching reads both through Joint and PhysicsBody.
            joint = simulatedBone.GetComponent<ConfigurableJoint>();
            rb = simulatedBone.GetComponent<Rigidbody>();
            // Captured once; every later target-rotation call uses it as the joint's reference
            // rotation.
            StartJointRotation = ZendeVik.Utilities.PhysicsUtilities.GetStartingRotation(Joint);
        }

        internal void ReadAnimation()
        {
            // World position and rotation serve position matching and world-space joints; local
            // rotation serves local-space joints and angular velocity.
            CurrentPose = new RagdollBonePose(
                targetBone.position,
                targetBone.rotation,
                targetBone.localRotation
            );
        }

        internal void UpdatePreviousPose()
        {
            // Called after each physics step's matching, so the next UpdateVelocity compares the
            // newer sample with this one.
            PreviousPose = new RagdollBonePose(
                CurrentPose.WorldPosition,
                CurrentPose.WorldRotation,
                CurrentPose.LocalRotation
            );
        }

        internal void UpdateVelocity(float deltaTime)
        {
            // A zero or negative step skips the update and keeps the last velocities.
            if (deltaTime <= 0) return;

            LinearVelocity = ZendeVik.Utilities.PhysicsUtilities.CalculateLinearVelocity(
                CurrentPose.WorldPosition,
                PreviousPose.WorldPosition,
                deltaTime
            );

            // Uses local rotations, so the result matches the local-space target angular velocity
            // later set on the joint.
            AngularVelocity = ZendeVik.Utilities.PhysicsUtilities.CalculateAngularVelocity(
                CurrentPose.LocalRotation,
                PreviousPose.LocalRotation,
                deltaTime
            );
        }
    }
}
