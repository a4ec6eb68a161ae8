/*
 * Exercises the two-bone IK solver and the ragdoll by building small scenes through Host.Load and
 * stepping simulated time with Host.Frame and Host.Run. Arm returns an IK rig on a two-segment
 * arm. Skelly returns a ragdoll whose Collision and Animated hierarchies mirror each other bone
 * for bone. Each test then moves targets or velocities and reads back transforms, rigidbodies,
 * joints and animator states. The expected numbers follow from the fixed geometry: every bone is 1
 * long, so full reach is 2.
 */
using UnityEngine;
using Xunit;
using ZendeVik.NightIK;
using ZendeVik.RagGen;
using Limit = ZendeVik.NightIK.TwoPointInverseKinematic.BoneAngluarLimit;
using State = ZendeVik.RagGen.RagdollStateManager.State;

namespace ZendeVik.Tests
{
    public class RigTests : Play
    {
        // A scene: Body > Shoulder (IK) > Elbow > Hand, bones 1 long along z, serialized fields set as the inspector would.
        static TwoPointInverseKinematic Arm(params (string field, object value)[] fields)
        {
            TwoPointInverseKinematic ik = null;
            Host.Load(() =>
            {
                ik = Make<TwoPointInverseKinematic>("Shoulder", Make<Transform>("Body"));
                var elbow = Make<Transform>("Elbow", ik.transform);
                // Both the elbow and the hand sit one unit further along local z, so with the
                // shoulder at the origin the hand rests at (0,0,2).
                elbow.localPosition = Make<Transform>("Hand", elbow).localPosition = Vector3.forward;
                // The fields are written inside the load callback, before Arm hands the rig to a
                // test.
                foreach (var (f, v) in fields) Scenes.Set(ik, f, v);
            });
            return ik;
        }

        // A scene: Skelly (Ragdoll, kinematic body, box, state manager) > Collision > Hips > Spine (joints) and Animated (Animator) > Hips > Spine.
        static Ragdoll Skelly(BoneProfile profile = null)
        {
            Ragdoll r = null;
            Host.Load(() =>
            {
                r = Make<Ragdoll>("Skelly");
                r.gameObject.AddComponent<Rigidbody>().isKinematic = true;
                r.gameObject.AddComponent<BoxCollider>();
                r.gameObject.AddComponent<RagdollStateManager>();
                // c and a track the current parent on the collision side and on the animated side,
                // so each loop pass nests the new bone under the previous one.
                Transform c = Make<Transform>("Collision", r.transform), a = Make<Animator>("Animated", r.transform).transform;
                // The bindings are set on the two hierarchy roots before any bone exists under
                // them.
                r.SetMeshBindings(a, c);
                foreach (var n in new[] { "Hips", "Spine" })
                {
                    c = Make<ConfigurableJoint>(n, c).transform;
                    c.gameObject.AddComponent<Rigidbody>();
                    c.gameObject.AddComponent<BoxCollider>();
                    a = Make<Transform>(n, a);
                    // Mirrored bones share the same local offset, one unit up, so each collision
                    // bone starts exactly on its animated partner.
                    a.localPosition = c.localPosition = Vector3.up;
                }
                // A null profile is written as it stands, so Skelly() with no argument leaves the
                // default bone profile unset.
                Scenes.Set(r, "defaultBoneProfile", profile);
            });
            return r;
        }

        [Fact]
        public void IkMakesTargetAndHintAndResetDataClearsTheRig()
        {
            var ik = Arm();
            // Loading the arm is expected to create the Target and Hint objects. The target starts
            // on the hand at (0,0,2), parented to Body, the shoulder's parent.
            Transform target = GameObject.Find("Target").transform, hint = GameObject.Find("Hint").transform;
            Assert.Equal((new Vector3(0, 0, 2), "Body"), (target.position, target.parent.name));
            // The hint is expected 0.03 above the target in local space.
            Assert.Equal(target.localPosition + new Vector3(0, 0.03f, 0), hint.localPosition);
            Assert.True(ik.IsValidIKRig);
            // ResetData makes the rig invalid, and the Solve that follows is called on that
            // invalid rig with no exception expected.
            ik.ResetData();
            Assert.False(ik.IsValidIKRig);
            ik.Solve();
            ik.GenerateTargets();
            ik.SetTargetPosition(Vector3.one);
            // GenerateTargets makes the rig valid again, yet the Target found at the start stays
            // where it was after SetTargetPosition(Vector3.one).
            Assert.True(ik.IsValidIKRig && target.position != Vector3.one);
        }

        [Fact]
        public void SolveReachesTheTargetBendingTowardTheHintAndStretchesTowardAFarOne()
        {
            // With all three limits off, only the target and the hint decide the bend.
            var ik = Arm(("angularX", Limit.None), ("angularY", Limit.None), ("angularZ", Limit.None));
            Transform elbow = ik.transform.GetChild(0), hand = elbow.GetChild(0), hint = GameObject.Find("Hint").transform;
            ik.SetTargetPosition(new Vector3(0, 0, 1.5f));
            foreach (var side in new[] { 1, -1 })
            {
                // The hint alternates above and below the middle of the reach, so the elbow should
                // flip sides.
                hint.position = new Vector3(0, side, 0.75f);
                ik.Solve();
                Assert.True((hand.position - new Vector3(0, 0, 1.5f)).magnitude < 1e-3f, hand.position.ToString());
                // Both bones are 1 long and the target is 1.5 away, so the elbow sits at z 0.75
                // and at height sqrt(1 - 0.75²) = sqrt(0.4375) ≈ 0.661, on the hint's side.
                Assert.Equal(0.661f * side, elbow.position.y, 2);
            }
            // (0,3,4) is 5 away, beyond the reach of 2, so the arm should straighten along
            // (0,0.6,0.8) and put the hand at 2 × that = (0,1.2,1.6).
            ik.SetTargetPosition(new Vector3(0, 3, 4));
            ik.Solve();
            Assert.True(Vector3.Distance(hand.position, new Vector3(0, 1.2f, 1.6f)) < 0.05f, hand.position.ToString());
            ik.SetTargetPosition(Vector3.zero); // at the shoulder
            ik.Solve();
            // A zero-length direction to the target must not put NaN into the hand position.
            Assert.False(float.IsNaN(hand.position.x + hand.position.y + hand.position.z), hand.position.ToString());
        }

        [Fact]
        public void LimitsClampEachBoneOwnAnglesAndResetZeroesTheAxis()
        {
            // X is clamped, with a root minimum of -90 and a middle maximum of 30; Y is reset and
            // Z is free.
            var ik = Arm(("angularX", Limit.Clamped), ("angularY", Limit.Reset), ("angularZ", Limit.None),
                ("startRotationMinLimit", new Vector3(-90, 0, 0)), ("middleRotationMaxLimit", new Vector3(30, 0, 0)));
            GameObject.Find("Hint").transform.position = new Vector3(0, 1, 0.75f);
            ik.SetTargetPosition(new Vector3(0.5f, 0, 1.5f));
            ik.Solve();
            // Euler angles read back in 0..360, so a root X between -90 and -30 shows as 270..330.
            Vector3 root = ik.transform.localEulerAngles, middle = ik.transform.GetChild(0).localEulerAngles;
            // Reaching the target's 0.5 sideways offset would need a Y turn, but the reset limit
            // keeps the root's Y at 0.
            Assert.Equal(0f, root.y, 3);
            Assert.InRange(root.x, 270f, 330f);
            // The middle bone's X ends exactly on its 30 degree maximum.
            Assert.Equal(30f, middle.x, 2);
        }

        [Fact]
        public void CastRayHitsBelowTheHandThenBelowTheTargetWithinTheMask()
        {
            var ik = Arm();
            // Each floor box is 0.02 wide, with its centre 0.06 below the arm's height at z 2, so
            // only a ray going down from near that point can hit it.
            BoxCollider Box(float x)
            {
                var box = Make<BoxCollider>("Floor");
                box.transform.position = new Vector3(x, -0.06f, 2);
                box.size = Vector3.one * 0.02f;
                return box;
            }
            BoxCollider underHand = Box(0), underTarget = Box(1);
            // The target starts on the hand at (0,0,2), so the box at x 0 lies below both and is
            // hit first.
            Assert.Same(underHand, ik.CastRay().collider);
            underHand.gameObject.layer = 3;
            // The first box moves to layer 3 and the mask drops layer 3, so the ray passes through
            // it; with the target moved to x 1, the second box is hit.
            Scenes.Set(ik, "mask", (LayerMask)~(1 << 3));
            ik.SetTargetPosition(new Vector3(1, 0, 2));
            Assert.Same(underTarget, ik.CastRay().collider);
            // No box lies below x 5, so the hit's collider is null.
            ik.SetTargetPosition(new Vector3(5, 0, 2));
            Assert.Null(ik.CastRay().collider);
        }

        [Fact]
        public void RagdollAwakePairsBonesSharesWeightAndSetsBodiesJointsAndCollisions()
        {
            // The alpha and weight set on the shared profile are expected to reach each bone's
            // copy and the ragdoll's total weight.
            var profile = BoneProfile.GenerateDefault();
            (profile.alpha, profile.weight) = (0.5f, 3f);
            var r = Skelly(profile);
            // Lookups ignore case and accept partial names: HIPS and spi both match, while arm
            // matches nothing.
            Bone hips = r.GetBone("HIPS"), spine = r.GetBone("spi");
            Assert.Equal(new[] { hips, spine }, r.Bones);
            Assert.Null(r.GetBone("arm"));
            // Each Bone pairs an animated target with a collision bone, and only the first bone
            // down the chain is the root.
            Assert.Equal(("Animated", "Collision", true, false), (hips.targetBone.parent.name, hips.simulatedBone.parent.name, hips.isRoot, spine.isRoot));
            // Every bone gets its own profile instance, and none of them is the one passed in.
            Assert.True(hips.settingsProfile != spine.settingsProfile && hips.settingsProfile != profile);
            Assert.Equal(0.5f, spine.settingsProfile.alpha);
            Assert.Equal(3f, r.weight);
            // A total weight of 3 split between two bones gives 1.5 each.
            Assert.Equal((1.5f, 1.5f), (hips.PhysicsBody.mass, spine.PhysicsBody.mass));
            var rb = hips.PhysicsBody;
            Assert.Equal((20, RigidbodyInterpolation.Interpolate, CollisionDetectionMode.ContinuousDynamic, 0f), (rb.solverIterations, rb.interpolation, rb.collisionDetectionMode, rb.drag));
            Assert.Equal((Vector3.up, Vector3.forward), (hips.Joint.secondaryAxis, spine.Joint.secondaryAxis));
            Assert.Equal((4f, 6f), (hips.Joint.lowAngularXLimit.contactDistance, hips.Joint.angularYLimit.contactDistance));
            // The root's box collider ignores the hips, and the hips ignore the spine.
            Assert.True(Physics.GetIgnoreCollision(r.GetComponent<BoxCollider>(), hips.simulatedBone.GetComponent<Collider>()));
            Assert.True(Physics.GetIgnoreCollision(spine.simulatedBone.GetComponent<Collider>(), hips.simulatedBone.GetComponent<Collider>()));

            // The hips profile keeps weight 3 and the spine's drops to 1, so SetWeight(15, true)
            // splits 15 in a 3:1 ratio: 15 × 3/4 = 11.25 and 15 × 1/4 = 3.75. The hips angular X
            // spring is expected at 11250, 1000 times the hips mass.
            spine.settingsProfile.weight = 1;
            r.SetWeight(15, true);
            Assert.Equal((11.25f, 3.75f, 11250f), (rb.mass, spine.PhysicsBody.mass, hips.Joint.angularXLimitSpring.spring));
            hips.simulatedBone.position = new Vector3(3, 1, 0);
            rb.velocity = Vector3.one;
            // Repositioning is expected to move the ragdoll root onto the hips, zero the hips
            // velocity and keep the collision hierarchy under the root.
            r.RespotionToCollisionMesh();
            Assert.Equal((new Vector3(3, 1, 0), Vector3.zero, r.transform), (r.transform.position, rb.velocity, hips.simulatedBone.parent.parent));
        }

        [Fact]
        public void BonesChaseTheAnimationPerPower()
        {
            var r = Skelly();
            Bone hips = r.Bones[0], spine = r.Bones[1];
            Rigidbody rb = hips.PhysicsBody;
            Host.Frame(0.02f);
            // The animated hips jump 0.5 sideways, and 20 frames of 0.02 s (0.4 s) are expected to
            // pull the physical hips within 0.05 of them.
            hips.targetBone.position += Vector3.right * 0.5f;
            for (int i = 0; i < 20; i++) Host.Frame(0.02f);
            Assert.True(Vector3.Distance(rb.position, hips.targetBone.position) < 0.05f, rb.position.ToString());

            // With gravity off, only the drives act on the bodies.
            Physics.gravity = Vector3.zero;
            // Each frame moves the target 0.02 and turns it 1 degree: 1 unit/s and 50 degrees/s at
            // 0.02 s per frame.
            for (int i = 0; i < 4; i++)
            {
                hips.targetBone.position += Vector3.right * 0.02f;
                hips.targetBone.Rotate(0, 1, 0);
                Host.Frame(0.02f);
            }
            // The body is placed on the current pose with the target's own 1 unit/s, so its
            // velocity should still be 1 a frame later. The joint's target angular velocity is 50
            // degrees/s in radians.
            rb.position = hips.CurrentPose.WorldPosition;
            rb.velocity = Vector3.right;
            Host.Frame(0.02f);
            Assert.Equal(1f, rb.velocity.x, 3);
            Assert.Equal(Mathf.Deg2Rad * 50, hips.Joint.targetAngularVelocity.y, 3);
            // The spine is still powered, so it keeps a positive slerp spring.
            Assert.True(spine.Joint.slerpDrive.positionSpring > 0);

            // Unpowered should zero the spine's drive spring and force while leaving it dynamic.
            // Kinematic should make the hips kinematic and place them on the animated target
            // within the two frames.
            spine.SetPowerLevel(Bone.Power.Unpowered);
            hips.SetPowerLevel(Bone.Power.Kinematic);
            hips.targetBone.position += Vector3.forward;
            Host.Frame(0.02f);
            Host.Frame(0.02f);
            Assert.Equal((0f, 0f, false), (spine.Joint.slerpDrive.positionSpring, spine.Joint.slerpDrive.maximumForce, spine.PhysicsBody.isKinematic));
            Assert.Equal((true, hips.targetBone.position), (rb.isKinematic, rb.position));
        }

        [Fact]
        public void StateManagerFallsGetsUpAndDiesAndControllersReset()
        {
            var r = Skelly();
            var manager = r.GetComponent<RagdollStateManager>();
            var animator = r.RagdollAnimator.Animator;
            (State, Bone.Power, float) Now() => (manager.RagdollState, r.Bones[1].settingsProfile.power, r.Bones[1].settingsProfile.alpha);
            Host.Run(3.5f);
            // A downward speed of 2, set after 3.5 s of running, should switch to Falling within
            // one frame, playing Skelly_Fall with alpha 0.005.
            r.PhysicsBody.velocity = Vector3.down * 2;
            Host.Frame();
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Skelly_Fall"));
            Assert.Equal((State.Falling, Bone.Power.Powered, 0.005f), Now());
            r.PhysicsBody.velocity = Vector3.zero;
            // With the velocity cleared, the ragdoll is still Falling 3.9 s later with alpha 0.
            // Another 0.2 s, about 4.1 s in all, brings Skelly_Getup, Standing and alpha 0.25.
            Host.Run(3.9f);
            Assert.Equal((State.Falling, Bone.Power.Powered, 0f), Now());
            Host.Run(0.2f);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Skelly_Getup"));
            Assert.Equal((State.Standing, Bone.Power.Powered, 0.25f), Now());
            // Once Dead, a faster fall of 3 starts no fall animation, and power switches to
            // Unpowered while alpha stays at 0.25.
            manager.SetState(State.Dead);
            r.PhysicsBody.velocity = Vector3.down * 3;
            Host.Frame();
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Skelly_Getup"));
            Assert.Equal((State.Dead, Bone.Power.Unpowered, 0.25f), Now());

            // ResetController should restore the controller that was present before the first
            // LoadController, not the one replaced by the second load.
            RuntimeAnimatorController first = new RuntimeAnimatorController(), other = new RuntimeAnimatorController();
            animator.runtimeAnimatorController = first;
            r.RagdollAnimator.LoadController(other);
            Assert.Same(other, animator.runtimeAnimatorController);
            r.RagdollAnimator.LoadController(new RuntimeAnimatorController());
            r.RagdollAnimator.ResetController();
            Assert.Same(first, animator.runtimeAnimatorController);
        }
    }
}
