/*
 * Extension methods on Bone that carry out each power mode. They snap a body onto its target,
 * match position with acceleration forces, match rotation by setting the joint's target rotation,
 * target angular velocity and slerp drive, zero the drive for limp bones, or move the body
 * kinematically. RagdollAnimator calls them on each physics step.
 */
using ZendeVik.Utilities;
using UnityEngine;

namespace ZendeVik.RagGen.Utilities
{
    public static class RagdollUtilities
    {
        public static void SnapBoneToTarget(this Bone bone)
        {
            Rigidbody rb = bone.PhysicsBody;
            // Writing the rigidbody's position and rotation teleports the body, with no sweep
            // between old and new places.
            rb.position = bone.targetBone.position;
            rb.rotation = bone.targetBone.rotation;
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }

        public static void PoweredPositionMatch(this Bone bone, float positionAlpha, float dampingRatio, float maxAccelerationLimit, float deltaTime)
        {
            Rigidbody rb = bone.PhysicsBody;
            RagdollBonePose pose = bone.CurrentPose;
            if (rb == null) return;

            // Forces only act on a dynamic body, so a bone coming out of kinematic mode is
            // released here.
            rb.isKinematic = false;

            Vector3 accel = PhysicsUtilities.GetAccelerationFromPositionSpring(
                rb.position,
                pose.WorldPosition,
                rb.velocity,
                bone.LinearVelocity, 
                positionAlpha, 
                dampingRatio,
                rb.mass,
                deltaTime
            );

            PhysicsUtilities.LimitAcceleration(ref accel, maxAccelerationLimit);

            // Acceleration mode ignores mass, so bodies of any mass follow the same spring.
            rb.AddForce(
                accel,
                ForceMode.Acceleration
            );
        }

        public static void PoweredRotationMatch(this Bone bone, float rotationAlpha, float dampingRatio, float maxAccelerationLimit, float deltaTime)
        {
            Rigidbody rb = bone.PhysicsBody;
            ConfigurableJoint joint = bone.Joint;
            if (joint == null || rb == null) return;

            // Order: target rotation, then target angular velocity, then drive strength; all three
            // are refreshed on every step.
            bone.SetTargetRotation();
            PhysicsUtilities.SetTargetAngularVelocityLocal(
                joint,
                bone.AngularVelocity,
                bone.StartJointRotation
            );

            joint.slerpDrive = PhysicsUtilities.GetRotationMatchingJointDrive(
                rotationAlpha,
                dampingRatio,
                rb.mass,
                deltaTime,
                maxAccelerationLimit
            );
        }

        public static void UnpowerBone(this Bone bone)
        {
            bone.PhysicsBody.isKinematic = false;
            // Zero spring, damper and force cap leave the slerp drive exerting no torque, so only
            // gravity, collisions and joint limits move the bone.
            bone.Joint.slerpDrive = new JointDrive()
            {
                maximumForce = 0f,
                positionDamper = 0f,
                positionSpring = 0f
            };
        }

        public static void KinematicMatch(this Bone pair)
        {
            var rb = pair.PhysicsBody;
            rb.isKinematic = true;
            // MovePosition and MoveRotation on a kinematic body take effect in the next physics
            // step and follow its interpolation.
            rb.MovePosition(pair.CurrentPose.WorldPosition);
            rb.MoveRotation(pair.CurrentPose.WorldRotation);
        }

        public static void SetTargetRotation(this Bone bone)
        {
            ConfigurableJoint joint = bone.Joint;

            if (joint == null) return;

            // Joints configured in world space get the world rotation; all others get the local
            // rotation.
            if (joint.configuredInWorldSpace)
            {
                PhysicsUtilities.SetTargetRotation(
                    joint,
                    bone.CurrentPose.WorldRotation,
                    bone.StartJointRotation
                );
            }
            else
            {
                PhysicsUtilities.SetTargetRotationLocal(
                    joint,
                    bone.CurrentPose.LocalRotation,
                    bone.StartJointRotation
                );
            }
        }
    }
}
