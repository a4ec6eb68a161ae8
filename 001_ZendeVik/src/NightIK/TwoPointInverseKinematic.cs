/*
 * Bends a three-bone chain (root, middle, end) toward a target transform, with a hint transform
 * setting the direction the chain bends. Solve aims the root, then uses the law of cosines to turn
 * it back so the middle joint bends. It then aims the middle at the target, copies the target's
 * rotation onto the end, and last applies per-axis euler limits to each bone. Awake runs
 * GenerateTargets so missing bones, target and hint are filled in before the first Solve, and
 * Solve does nothing while any of the five transforms is null. CastRay probes along a configurable
 * local axis for ground or surface contact near the end or target.
 */
using UnityEngine;

namespace ZendeVik.NightIK
{
   public sealed class TwoPointInverseKinematic : NightIK
   {
      /// <summary>
      /// Picks the direction GetAxis returns, expressed in this component's own rotation.
      /// </summary>
      public enum RotationAxis
      {
         Forwards,
         Backwards,
         Left,
         Right,
         Up,
         Down,
      }

      /// <summary>
      /// How LimitAngle treats one euler axis: None only remaps to -180..180, Clamped remaps then
      /// clamps to the min..max limits, and Reset falls to the default branch, which returns 0.
      /// </summary>
      public enum BoneAngluarLimit
      {
         None,
         Reset,
         Clamped,
      }

      #region Private Properties

      /// <summary>
      /// Length of both CastRay probes and of the gizmo ray.
      /// </summary>
      [Space(20)]
      [SerializeField] private float detectionDistance = 0.08f;
      [SerializeField] private LayerMask mask = Physics.AllLayers;

      [Space]
      [SerializeField] private RotationAxis axis = RotationAxis.Down;

      /// <summary>
      /// By default the X and Y axes of every bone are forced to zero and only Z follows the clamp
      /// limits.
      /// </summary>
      [Space]

      [SerializeField] private BoneAngluarLimit angularX = BoneAngluarLimit.Reset;
      [SerializeField] private BoneAngluarLimit angularY = BoneAngluarLimit.Reset;
      [SerializeField] private BoneAngluarLimit angularZ = BoneAngluarLimit.Clamped;

      /// <summary>
      /// Limits are degrees compared against angles already remapped to -180..180. They default to
      /// zero, so a Clamped axis is pinned at 0 until they are set.
      /// </summary>
      [Space]

      [SerializeField] private Vector3 startRotationMinLimit = Vector3.zero;
      [SerializeField] private Vector3 startRotationMaxLimit = Vector3.zero;

      [SerializeField] private Vector3 middleRotationMinLimit = Vector3.zero;
      [SerializeField] private Vector3 middleRotationMaxLimit = Vector3.zero;

      [SerializeField] private Vector3 endRotationMinLimit = Vector3.zero;
      [SerializeField] private Vector3 endRotationMaxLimit = Vector3.zero;

      [SerializeField][Tooltip("The target the bone will try to match.")]
      private Transform target;

      [SerializeField][Tooltip("The hint for the middle joint to rotate based on.")]
      private Transform hint;

      [Space(10)]
      [SerializeField][Tooltip("The very root of the IK bone.")]
      private Transform root;

      [SerializeField][Tooltip("The middle joint of the IK bone.")]
      private Transform middle;

      [SerializeField][Tooltip("The very tip of the IK bone.")]
      private Transform end;

      /// <summary>
      /// Offsets are applied with Rotate in the bone's local space after each bone has been aimed,
      /// to correct for bones whose modelled forward axis differs.
      /// </summary>
      [Space(10)]
      [SerializeField][Tooltip("The rotation offset for the root.")]
      private Vector3 rootOffsetRotation;

      [SerializeField][Tooltip("The rotation offset for the middle.")]
      private Vector3 middleOffsetRotation;

      [SerializeField][Tooltip("The rotation offset for the end.")]
      private Vector3 endOffsetRotation;

      #endregion

      #region Private Variables

      /// <summary>
      /// Scratch values rewritten on every Solve, kept as fields only to avoid locals.
      /// </summary>
      private float angle;
      private float rootLength;
      private float middleLength;
      private float limbLength;
      private float targetDistance;
      private float adjacent;

      #endregion

      /// <summary>
      /// Solve and CastRay read all five transforms.
      /// </summary>
      public override bool IsValidIKRig => root != null && middle != null && end != null && hint != null && target != null;

      private void Awake()
      {
         GenerateTargets();
      }

      public override void Solve()
      {
         if (!IsValidIKRig)
            return;

         // The hint direction is passed as the up vector, so moving the hint rolls the whole chain
         // around the root-to-target line.
         root.LookAt(target, hint.position - root.position);
         root.Rotate(rootOffsetRotation);

         // The normal of the plane through root, hint and middle is taken after the root has been
         // aimed, and both the root bend and the middle's up vector use it.
         Vector3 planeNormal = Vector3.Cross(hint.position - root.position, middle.position - root.position);

         rootLength = Vector3.Distance(root.position, middle.position);
         middleLength = Vector3.Distance(middle.position, end.position);
         limbLength = rootLength + middleLength;
         targetDistance = Vector3.Distance(root.position, target.position);
         // Keeps reach just inside what the two bones can span, from just over their difference to
         // just under full limb length (99.9%), so adjacent/rootLength stays within -1..1 and Acos
         // never returns NaN.
         targetDistance = Mathf.Clamp(targetDistance, Mathf.Abs(rootLength - middleLength) + limbLength * 0.001f, limbLength - limbLength * 0.001f);
         // Law of cosines gives the length of the root bone's projection onto the root-to-target
         // line. With rootLength 1, middleLength 1 and targetDistance 1: adjacent = (1 - 1 + 1) /
         // 2 = 0.5, so angle = acos(0.5) = 60 degrees.
         adjacent = (rootLength * rootLength - middleLength * middleLength + targetDistance * targetDistance) / (2f * targetDistance);
         angle = Mathf.Acos(adjacent / rootLength) * Mathf.Rad2Deg;

         // The root was aimed straight at the target, so turning it back by the triangle's angle
         // moves the middle joint off that line. The sign chooses which side of the plane the
         // elbow goes.
         root.RotateAround(root.position, planeNormal, -angle);
         // Once the root has been bent, aiming the middle at the target closes the triangle so the
         // end lands on the target when it is in reach.
         middle.LookAt(target, planeNormal);
         middle.Rotate(middleOffsetRotation);

         // The end takes the target's world rotation rather than being aimed.
         end.rotation = target.rotation;
         end.Rotate(endOffsetRotation);

         // Each bone's limits apply to its own local euler angles.
         root.localRotation = AngularLimit(root, this.startRotationMinLimit, this.startRotationMaxLimit);
         // Limits run last and overwrite the solved rotations, so a tight limit can keep the end
         // from reaching the target.
         middle.localRotation = AngularLimit(middle, this.middleRotationMinLimit, this.middleRotationMaxLimit);
         end.localRotation = AngularLimit(end, this.endRotationMinLimit, this.endRotationMaxLimit);
      }

      /// <summary>
      /// Solve reads the target on its next call; the same holds for the rotation setter.
      /// </summary>
      public void SetTargetPosition(Vector3 position) => target.position = position;

      public void SetTargetRotation(Quaternion rotation) => target.rotation = rotation;

      /// <summary>
      /// Casts along GetAxis, ignoring triggers. It first casts from 0.02 past the end, then from
      /// 0.02 before the target. When neither ray hits, it returns a default RaycastHit whose
      /// collider is null.
      /// </summary>
      public RaycastHit CastRay()
      {
         RaycastHit hit;

         if (Physics.Raycast(end.position + GetAxis() * 0.02f, GetAxis(), out hit, detectionDistance, mask, QueryTriggerInteraction.Ignore))
         {
            return hit;
         }

         else if (Physics.Raycast(target.position - GetAxis() * 0.02f, GetAxis(), out hit, detectionDistance, mask, QueryTriggerInteraction.Ignore))
         {
            return hit;
         }

         // Callers tell a miss by the null collider.
         return new RaycastHit();
      }

      /// <summary>
      /// Root falls back to this transform, middle to its first child and end to that child's first
      /// child, so a bare hierarchy needs at least two nested children. Only references that are
      /// still null get replaced.
      /// </summary>
      public void GenerateTargets()
      {
         if (root == null)
            root = this.transform;

         if (middle == null)
            middle = this.transform.GetChild(0);

         if (end == null)
            end = this.transform.GetChild(0).GetChild(0);

         // A new target is parented to this transform's parent and starts at the end bone's
         // position with identity local rotation.
         if (target == null)
         {
            target = new GameObject("Target").transform;
            target.SetParent(this.transform.parent);
            target.position = end.position;
            target.localRotation = Quaternion.identity;
         }

         // The hint's position is taken from the target's local position, so both are expected to
         // share a parent.
         if (hint == null)
         {
            hint = new GameObject("Hint").transform;
            hint.SetParent(this.transform.parent);
            // Placed 0.03 above the target in parent space, which gives LookAt a non-degenerate up
            // vector.
            hint.localPosition = target.localPosition + new Vector3(0, 0.03f, 0);
            hint.localRotation = Quaternion.identity;
         }
      }

      /// <summary>
      /// After this, IsValidIKRig is false and Solve does nothing until GenerateTargets runs again.
      /// </summary>
      public void ResetData()
      {
         root = null;
         middle = null;
         end = null;
         target = null;
         hint = null;
         rootOffsetRotation = Vector3.zero;
         middleOffsetRotation = Vector3.zero;
         endOffsetRotation = Vector3.zero;
      }

      /// <summary>
      /// Directions follow this component's world rotation, not the bones'.
      /// </summary>
      public Vector3 GetAxis()
      {
         switch (this.axis)
         {
            // Any value outside the enum gets the downward direction.
            default:
               return this.transform.rotation * -Vector3.up;
            case RotationAxis.Forwards:
               return this.transform.rotation * Vector3.forward;
            case RotationAxis.Backwards:
               return this.transform.rotation * Vector3.back;
            case RotationAxis.Left:
               return this.transform.rotation * Vector3.left;
            case RotationAxis.Right:
               return this.transform.rotation * Vector3.right;
            case RotationAxis.Up:
               return this.transform.rotation * Vector3.up;
            case RotationAxis.Down:
               return this.transform.rotation * Vector3.down;
         }
      }

      /// <summary>
      /// Unity reports local euler angles in 0..360. Each component is limited on its own and the
      /// result is rebuilt into a quaternion.
      /// </summary>
      private Quaternion AngularLimit(Transform bone, Vector3 min, Vector3 max)
      {
         Vector3 euler = bone.localEulerAngles;

         euler.x = LimitAngle(euler.x, min.x, max.x, this.angularX);
         euler.y = LimitAngle(euler.y, min.y, max.y, this.angularY);
         euler.z = LimitAngle(euler.z, min.z, max.z, this.angularZ);

         return Quaternion.Euler(euler);
      }

      /// <summary>
      /// Example: 350 becomes -10. With Clamped and limits -5..5, that gives -5. With None it stays
      /// -10, and with Reset it becomes 0.
      /// </summary>
      private float LimitAngle(float angle, float min, float max, BoneAngluarLimit limit)
      {
         switch (limit)
         {
            default:
               return 0;
            case BoneAngluarLimit.None:
               return angle > 180f ? angle - 360f : angle;
            case BoneAngluarLimit.Clamped:
               return Mathf.Clamp(angle > 180f ? angle - 360f : angle, min, max);
         }
      }

      /// <summary>
      /// Draws the first of CastRay's two rays in the editor.
      /// </summary>
      private void OnDrawGizmos()
      {
         if (end != null)
         {
            Gizmos.color = Color.blue;
            Gizmos.DrawRay(end.position + GetAxis() * 0.02f, GetAxis() * detectionDistance);
         }
      }
   }
}
