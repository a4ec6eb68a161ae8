// Stands in for Unity; not the engine. Joints keep their settings; no joint solver runs.
namespace UnityEngine
{
    public struct JointDrive { public float positionSpring, positionDamper, maximumForce; }
    public struct SoftJointLimit { public float limit, bounciness, contactDistance; }
    public struct SoftJointLimitSpring { public float spring, damper; }

    /// <summary>
    /// Joint here has no connectedBody, anchor or breakForce, and no joint solver reads these
    /// settings, whereas Unity's Joint has them and its solver enforces them.
    /// </summary>
    public class Joint : Component
    {
        public Vector3 axis { get; set; } = Vector3.right;
    }

    public class ConfigurableJoint : Joint
    {
        public Vector3 secondaryAxis { get; set; } = Vector3.up;
        public bool configuredInWorldSpace { get; set; }
        public Quaternion targetRotation { get; set; } = Quaternion.identity;
        public Vector3 targetAngularVelocity { get; set; }
        public JointDrive slerpDrive { get; set; } = new JointDrive { maximumForce = float.MaxValue };
        public SoftJointLimitSpring angularXLimitSpring { get; set; }
        public SoftJointLimitSpring angularYZLimitSpring { get; set; }
        public SoftJointLimit lowAngularXLimit { get; set; }
        public SoftJointLimit highAngularXLimit { get; set; }
        public SoftJointLimit angularYLimit { get; set; }
        public SoftJointLimit angularZLimit { get; set; }
    }
}
