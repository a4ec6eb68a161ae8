// Stands in for Unity; not the engine. Rigidbody: Physics.Simulate integrates forces, gravity and drag; no collision response.
namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    /// <summary>
    /// There is no AddTorque, so angular velocity changes only when set directly. Simulate never
    /// reads interpolation, collisionDetectionMode or solverIterations, which Unity's solver uses.
    /// </summary>
    public class Rigidbody : Component
    {
        internal Vector3 acceleration, velocityChange;
        internal Vector3? movePosition;
        internal Quaternion? moveRotation;

        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public float sleepThreshold { get; set; } = 0.005f;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public int solverIterations { get; set; } = 6;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void MovePosition(Vector3 position) => movePosition = position;
        public void MoveRotation(Quaternion rot) => moveRotation = rot;
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: acceleration += force / mass; break;
                case ForceMode.Acceleration: acceleration += force; break;
                case ForceMode.Impulse: velocityChange += force / mass; break;
                case ForceMode.VelocityChange: velocityChange += force; break;
            }
        }
    }
}
