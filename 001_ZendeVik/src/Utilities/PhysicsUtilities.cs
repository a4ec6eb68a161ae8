/*
 * Extension helpers for Unity physics: toggling collisions between two hierarchies, and driving
 * ConfigurableJoint targets relative to a start rotation taken from GetStartingRotation. It also
 * derives velocities from two samples and turns a stiffness factor and damping ratio into spring
 * accelerations or joint drives. The spring helpers share one stiffness formula and one damping
 * formula.
 */
using UnityEngine;

namespace ZendeVik.Utilities
{
    public static class PhysicsUtilities
    {
        public static void SetCollision(this Component a, Component b, bool ignore = true)
        {
            // Only active colliders are found, and every pair across the two sets is changed, so 3
            // and 4 colliders mean 12 calls. Pass ignore as false to restore collisions.
            Collider[] firstColliders = a.GetComponentsInChildren<Collider>();
            Collider[] secondColliders = b.GetComponentsInChildren<Collider>();

            foreach (Collider first in firstColliders)
                foreach (Collider second in secondColliders)
                    Physics.IgnoreCollision(first, second, ignore);
        }

        public static void SetTargetAngularVelocityLocal(this ConfigurableJoint joint, Vector3 targetAngularVelocity, Quaternion startingLocalRotation)
        {
            // The velocity is rotated by the starting local rotation; a null joint is left
            // untouched.
            if (joint != null)
                joint.targetAngularVelocity = startingLocalRotation * targetAngularVelocity;
        }

        public static void SetTargetRotationLocal(this ConfigurableJoint joint, Quaternion targetLocalRotation, Quaternion startLocalRotation)
        {
            if (joint.configuredInWorldSpace)
                Debug.LogError("SetTargetRotationLocal should not be used with joints that are configured in world space. For world space joints, use SetTargetRotation.", joint);

            // A space mismatch is only logged; the rotation is still applied.
            SetTargetRotationInternal(joint, targetLocalRotation, startLocalRotation, Space.Self);
        }

        public static void SetTargetRotation(this ConfigurableJoint joint, Quaternion targetWorldRotation, Quaternion startWorldRotation)
        {
            if (!joint.configuredInWorldSpace)
                Debug.LogError("SetTargetRotation must be used with joints that are configured in world space. For local space joints, use SetTargetRotationLocal.", joint);

            SetTargetRotationInternal(joint, targetWorldRotation, startWorldRotation, Space.World);
        }

        public static Quaternion GetStartingRotation(this ConfigurableJoint joint)
        {
            // Returns the rotation in the space the setters check, so the result is the start
            // rotation to pass back to them.
            if (!joint.configuredInWorldSpace)
                return joint.transform.localRotation;
            else
                return joint.transform.rotation;
        }

        public static Vector3 CalculateLinearVelocity(Vector3 a, Vector3 b, float t)
        {
            // a is the later position and b the earlier, so a=(2,0,0), b=(0,0,0) and t=0.5 give
            // (4,0,0).
            return (a - b) / t;
        }

        public static Vector3 CalculateAngularVelocity(Quaternion a, Quaternion b, float t)
        {
            var q = a * Quaternion.Inverse(b);

            // ToAngleAxis yields an angle from 0 to 360, so it is wrapped to take the short way.
            // For example, 270 becomes -90, and with t=0.5 the result is about -3.14 rad/s about
            // the axis.
            q.ToAngleAxis(out float angle, out Vector3 axis);

            angle = angle > 180f ? angle - 360f : angle;
            return (Mathf.Deg2Rad * angle / t) * axis;
        }

        public static Vector3 GetAccelerationFromPositionSpring(Vector3 currentPos, Vector3 targetPos, Vector3 currentLinearVel, Vector3 targetLinearVel, float alpha, float dampingRatio, float mass, float dt)
        {
            float k = GetSpringStiffnessFromAlpha(alpha, mass, dt);
            float b = GetSpringDampingFromDampingRatio(dampingRatio, k, mass);

            var deltaPosition = (currentPos - targetPos);
            var deltaVelocity = (currentLinearVel - targetLinearVel);

            // Example: with mass 1, alpha 0.5 and dt 0.02, k is 1250 and, at damping ratio 1, b is
            // about 70.7. An offset of 0.1 alone then gives an acceleration of -125.
            return (-k / mass) * deltaPosition - (b / mass) * deltaVelocity;
        }

        public static JointDrive GetRotationMatchingJointDrive(float alpha, float dampingRatio, float mass, float dt, float maxAcceleration)
        {
            JointDrive drive = new JointDrive();

            float k = GetSpringStiffnessFromAlpha(alpha, mass, dt);
            float b = GetSpringDampingFromDampingRatio(dampingRatio, k, mass);

            drive.positionSpring = k;
            drive.positionDamper = b;
            // The cap is given as an acceleration and scaled by mass into a force limit.
            drive.maximumForce = maxAcceleration * mass;

            return drive;
        }

        private static float GetSpringStiffnessFromAlpha(float alpha, float mass, float dt)
        {
            // With this k the spring acceleration times dt squared equals alpha times the offset.
            return (mass * alpha) / (dt * dt);
        }

        private static float GetSpringDampingFromDampingRatio(float dampingRatio, float k, float mass)
        {
            // A ratio of 1 gives critical damping, 2 times the square root of k times mass; below
            // 1 the spring overshoots.
            return dampingRatio * (2.0f * Mathf.Sqrt(k * mass));
        }

        public static Vector3 LimitAcceleration(ref Vector3 acceleration, float maxAcceleration)
        {
            // Only the returned copy has NaN replaced and each axis clamped; the ref argument
            // keeps the magnitude clamp alone.
            acceleration = Vector3.ClampMagnitude(acceleration, maxAcceleration);
            return FixNaN(acceleration);
        }

        public static float FixNaN(this float input)
        {
            // NaN becomes 0, and anything else, infinities included, is clamped to the range -1000
            // to 1000.
            return float.IsNaN(input) ? 0 : Mathf.Clamp(input, -1000, 1000);
        }

        public static Vector3 FixNaN(this Vector3 input)
        {
            return new Vector3(
                float.IsNaN(input.x) ? 0 : Mathf.Clamp(input.x, -1000, 1000),
                float.IsNaN(input.y) ? 0 : Mathf.Clamp(input.y, -1000, 1000),
                float.IsNaN(input.z) ? 0 : Mathf.Clamp(input.z, -1000, 1000));
        }

        public static Quaternion FixNaN(this Quaternion input)
        {
            // Components are handled one by one and the result is not normalized, so an all-NaN
            // input becomes (0,0,0,0).
            return new Quaternion(
                float.IsNaN(input.x) ? 0 : Mathf.Clamp(input.x, -1000, 1000),
                float.IsNaN(input.y) ? 0 : Mathf.Clamp(input.y, -1000, 1000),
                float.IsNaN(input.z) ? 0 : Mathf.Clamp(input.z, -1000, 1000),
                float.IsNaN(input.w) ? 0 : Mathf.Clamp(input.w, -1000, 1000));
        }

        private static void SetTargetRotationInternal(ConfigurableJoint joint, Quaternion targetRotation, Quaternion startRotation, Space space)
        {
            // Calculate the rotation expressed by the joint's axis and secondary axis
            Vector3 right = joint.axis;
            // forward is perpendicular to both axes, and up is recomputed from forward and right,
            // so the frame stays orthogonal even when secondaryAxis is not perpendicular to axis.
            Vector3 forward = Vector3.Cross(joint.axis, joint.secondaryAxis);
            Vector3 up = Vector3.Cross(forward, right);
            Quaternion worldToJointSpace = Quaternion.LookRotation(forward, up);

            // Transform into world space
            Quaternion resultRotation = Quaternion.Inverse(worldToJointSpace);

            // Counter-rotate and apply the new local rotation.
            // Joint space is the inverse of world space, so we need to invert our value
            if (space == Space.World)
            {
                resultRotation *= startRotation * Quaternion.Inverse(targetRotation);
            }
            else
            {
                // Quaternion products do not commute, so the order differs by space. When target
                // equals start, either branch gives identity, and the joint holds its starting
                // pose.
                resultRotation *= Quaternion.Inverse(targetRotation) * startRotation;
            }

            // Transform back into joint space
            resultRotation *= worldToJointSpace;

            // Set target rotation to our newly calculated rotation
            joint.targetRotation = resultRotation;
        }
    }
}
