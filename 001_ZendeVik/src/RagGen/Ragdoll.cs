/*
 * Builds the ragdoll's bones by pairing each ConfigurableJoint under the collision mesh with the
 * same-named transform under the animated mesh. It then configures their rigidbodies, masses and
 * joint limits. In Awake it makes sure a default profile exists before finding the bones, so every
 * bone gets initialized with its own copy. The total weight is split across bones in proportion to
 * each profile's weight, and joint springs are then scaled by the resulting masses.
 * RagdollAnimator and RagdollStateManager read Bones every frame; this class also offers name
 * lookup and repositioning.
 */
using System.Linq;
using UnityEngine;

namespace ZendeVik.RagGen
{
    [RequireComponent(typeof(RagdollAnimator))]
    public sealed class Ragdoll : MonoBehaviour
    {
        [SerializeField] BoneProfile defaultBoneProfile;

        [SerializeField] Transform collisionMesh; // Simulated mesh.
        [SerializeField] Transform targetMesh; // Target mesh.

        public Transform CollisionMesh => collisionMesh;
        public Transform AnimatedMesh => targetMesh;

        /// <summary>
        /// Total mass shared across all bones; ApplyBoneWeight overwrites it with whatever total it
        /// is given.
        /// </summary>
        public float weight = 2f;

        public Rigidbody PhysicsBody
        {
            get; private set;
        }

        public RagdollAnimator RagdollAnimator
        {
            get; private set;
        }

        public Bone[] Bones
        {
            get { return bones; }
            private set { bones = value; }
        }

        public BoneProfile DefaultBoneProfile
        {
            get { return defaultBoneProfile; }
            private set { defaultBoneProfile = value; }
        }

        public int RagdollSolverIterations
        {
            // Copied onto each rigidbody only in ApplyRigidbodySettings, so a later change needs
            // another ApplyAllSettings call.
            get; set;
        } = 20;

        /// <summary>
        /// Starts empty rather than null, so loops over Bones run harmlessly before Awake.
        /// </summary>
        private Bone[] bones = new Bone[0];
        /// <summary>
        /// The sum of the bones' profile weights, so the bone shares add up to the full weight. For
        /// example, three bones of weight 1 give a factor of 3, and each gets a third of the total.
        /// </summary>
        private float TotalWeightFactor
        {
            get
            {
                float weightFactor = 0f;

                // If Bones is null, the lifted comparison is false, the loop never runs, and the
                // factor is 0.
                for (int i = 0; i < Bones?.Length; i++)
                {
                    weightFactor += Bones[i].settingsProfile.weight;
                }

                return weightFactor;
            }
        }

        private void Awake()
        {
            RagdollAnimator = GetComponent<RagdollAnimator>();
            PhysicsBody = GetComponent<Rigidbody>();

            // Captured before the fallback below replaces a missing profile. With a serialized
            // profile, its weight becomes the total mass; with a generated one, the weight field
            // (2 by default) is used.
            bool hasDefault = defaultBoneProfile != null;

            // Must come before FindAllBones, which only initializes bones when a default profile
            // exists; without it, Joint and PhysicsBody would stay null.
            defaultBoneProfile = (defaultBoneProfile == null) ? BoneProfile.GenerateDefault() : defaultBoneProfile;
            Bones = FindAllBones();
            ApplyAllSettings(Bones, hasDefault);

            ZendeVik.Utilities.PhysicsUtilities.SetCollision(collisionMesh, transform, true);
        }

        public void RespotionToCollisionMesh()
        {
            // Both are unparented first, so moving the collision mesh and this object does not
            // drag the collision root along.
            collisionMesh.SetParent(null);
            RagdollAnimator.CollisionRoot.SetParent(null);

            collisionMesh.position = RagdollAnimator.CollisionRoot.position;
            transform.position = RagdollAnimator.CollisionRoot.position;

            // SetParent keeps world positions, so the root stays put while its former parents now
            // sit at its position.
            RagdollAnimator.CollisionRoot.SetParent(collisionMesh);
            collisionMesh.SetParent(transform);

            foreach(Bone bone in bones)
            {
                // Only linear velocity is cleared; angular velocity is left as it was.
                bone.PhysicsBody.velocity = Vector3.zero;
            }
        }

        public Bone GetBone(string name)
        {
            // Matching is case-insensitive: the query and each bone name are both lower-cased.
            name = name.ToLowerInvariant();

            for (int i = 0; i < Bones.Length; i++)
            {
                // Returns the first bone, in Bones order, whose name equals or contains the query.
                // For example, "arm" matches a bone named "LeftUpperArm" if no earlier bone
                // contains "arm".
                if (string.CompareOrdinal(Bones[i].targetBone.name.ToLowerInvariant(), name) == 0 ||
                    bones[i].targetBone.name.ToLowerInvariant().Contains(name)
                )
                {
                    return Bones[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Only swaps the array; the bones are neither initialized nor given settings here.
        /// </summary>
        public void SetBones(Bone[] bones)
        {
            this.bones = bones;
        }

        public void SetWeight(float weight = 200f, bool recalculate = false)
        {
            this.weight = weight;
            if (recalculate)
            {
                // Reapplies rigidbody settings, masses and limits, using this weight as the total.
                ApplyAllSettings(Bones);
            }
        }

        public void SetDefaultBoneProfile(BoneProfile profile)
        {
            DefaultBoneProfile = profile;
        }

        /// <summary>
        /// Only stores the transforms; bones are rebuilt only when FindAllBones is called again.
        /// </summary>
        public void SetMeshBindings(Transform targetMesh, Transform collisionMesh)
        {
            this.targetMesh = targetMesh;
            this.collisionMesh = collisionMesh;
        }

        public Bone[] FindAllBones()
        {
            if (collisionMesh == null) return new Bone[0];
            // Joints come back in hierarchy order, and the first one found is marked as the root
            // below.
            ConfigurableJoint[] joints = collisionMesh.GetComponentsInChildren<ConfigurableJoint>();
            Transform[] targetBones = targetMesh.GetComponentsInChildren<Transform>();

            Bone[] foundBones = new Bone[joints.Length];

            for (int i = 0; i < joints.Length; i++)
            {
                foundBones[i] = new Bone(
                    targetBones.First(child => child.name == joints[i].transform.name),
                    joints[i].transform,
                    i == 0 // Check for "RagdollRoot"
                );

                if (defaultBoneProfile != null)
                {
                   // Each bone gets its own copy of the profile, so per-bone changes reach neither
                   // the other bones nor the asset.
                   foundBones[i].Initialize(Instantiate(defaultBoneProfile));
                }
            }

            return foundBones;
        }

        /// <summary>
        /// Only drops the references; the rigidbodies and joints keep their current settings.
        /// </summary>
        public void Erase()
        {
            Bones = new Bone[0];
            DefaultBoneProfile = null;
        }

        public void ApplyAllSettings(Bone[] bones, bool useProfileWeight = false)
        {
            // Rigidbody settings come first, then masses, then limits, because the limit springs
            // are scaled by the masses just set.
            ApplyRigidbodySettings(bones);
            ApplyBoneWeight(!useProfileWeight ? weight : DefaultBoneProfile.weight);
        }

        /// <summary>
        /// Each body's mass is weight × profile weight ÷ TotalWeightFactor. For example, a weight
        /// of 2 with two bones of profile weight 1 gives 2 × 1/2 = 1 each.
        /// </summary>
        internal void ApplyBoneWeight(float newWeight)
        {
            // The given value replaces the stored total.
            weight = newWeight;
            float weightFactor = TotalWeightFactor;
            for (int i = 0; i < Bones.Length; i++)
            {
                Bones[i].PhysicsBody.mass = weight * (Bones[i].settingsProfile.weight / weightFactor);
            }

            // Limits are applied to Bones, not to the array passed to ApplyAllSettings.
            ApplyBoneLimits(Bones);
        }

        internal void ApplyBoneLimits(Bone[] bones)
        {
            foreach(Bone bone in bones)
            {
                ConfigurableJoint joint = bone.Joint;
                Rigidbody rigidbody = bone.PhysicsBody;

                // The root's secondary axis is up; every other bone uses forward.
                joint.axis = Vector3.right;
                joint.secondaryAxis = bone.isRoot ? Vector3.up : Vector3.forward;

                joint.angularXLimitSpring = new SoftJointLimitSpring
                {
                    spring = 5936f,
                    damper = 356f
                };
                joint.angularYZLimitSpring = new SoftJointLimitSpring
                {
                    spring = 5936f,
                    damper = 356f
                };

                // Base limits in degrees: low X at −20, Y at ±30, Z at ±8.
                joint.lowAngularXLimit = new SoftJointLimit { limit = -20, bounciness = 0.3f, contactDistance = 18 };
                joint.angularYLimit = new SoftJointLimit { limit = 30, bounciness = 0.3f, contactDistance = 6 };
                joint.angularZLimit = new SoftJointLimit { limit = 8, bounciness = 0.3f, contactDistance = 6 };

                // Scales with mass; for example, a mass of 0.5 gives spring 500 and damper 40.
                var limitSpring = new SoftJointLimitSpring { spring = 1000 * rigidbody.mass, damper = 80 * rigidbody.mass };
                joint.angularXLimitSpring = limitSpring;
                joint.angularYZLimitSpring = limitSpring;

                // The high X limit is read from the joint as already configured. For example, high
                // 70 and low −20 give a range of 90 and a contact distance of 18.
                float xRange = joint.highAngularXLimit.limit - joint.lowAngularXLimit.limit;
                joint.highAngularXLimit = new SoftJointLimit { limit = joint.highAngularXLimit.limit, bounciness = 0.3f, contactDistance = xRange * 0.2f };
                joint.lowAngularXLimit = new SoftJointLimit { limit = joint.lowAngularXLimit.limit, bounciness = 0.3f, contactDistance = xRange * 0.2f };
                // Y and Z contact distances are 20% of their limits: 30 gives 6, and 8 gives 1.6.
                joint.angularYLimit = new SoftJointLimit { limit = joint.angularYLimit.limit, bounciness = 0.3f, contactDistance = joint.angularYLimit.limit * 0.2f };
                joint.angularZLimit = new SoftJointLimit { limit = joint.angularZLimit.limit, bounciness = 0.3f, contactDistance = joint.angularZLimit.limit * 0.2f };
            }
        }

        internal void ApplyRigidbodySettings(Bone[] bones)
        {
            
            for (int i = 0; i < bones.Length; i++)
            {
                Rigidbody rigidbody = bones[i].PhysicsBody;

                rigidbody.useGravity = true;
                rigidbody.drag = 0f;
                rigidbody.angularDrag = 0.05f;
                // Interpolation smooths the rendered motion between physics steps.
                rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
                rigidbody.solverIterations = RagdollSolverIterations;
                // The mode follows isKinematic as it is now; later power changes made by the
                // animator do not update it.
                rigidbody.collisionDetectionMode = rigidbody.isKinematic ? CollisionDetectionMode.Discrete : CollisionDetectionMode.ContinuousDynamic;
            }
        }
    }
}
