/*
 * A ScriptableObject asset, creatable from the asset menu, that holds per-bone matching settings.
 * It stores the power mode, the matching strength (alpha), the damping ratio, an acceleration cap,
 * a mass-share weight and a flag that forces kinematic matching.
 */
using UnityEngine;

namespace ZendeVik.RagGen
{
    [CreateAssetMenu(menuName = "ZendeVik/RagGen/Bone Profile", fileName = "New_BoneProfile")]
    public class BoneProfile : ScriptableObject
    {
        public Bone.Power power = Bone.Power.Powered;

        public float alpha = 0.25f;
        public float dampingRatio = 0.5f;
        public float maxAcceleration = 500;
        public float weight = 1f;
        public bool ignorePhysics = false;

        public static BoneProfile GenerateDefault()
        {
            // Creates a runtime instance carrying the field defaults declared here.
            return CreateInstance<BoneProfile>();
        }

        public void SetPowerLevel(Bone bone, Bone.Power power)
        {
            this.power = power;
            // Only Kinematic touches the body here; the animator sets isKinematic again on each
            // physics step to match the current mode.
            if (power == Bone.Power.Kinematic)
            {
                bone.PhysicsBody.isKinematic = true;
            }
        }
    }
}
