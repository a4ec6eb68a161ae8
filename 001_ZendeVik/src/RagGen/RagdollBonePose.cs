/*
 * An immutable snapshot of one animated bone, holding world position, world rotation and local
 * rotation, taken together so velocity and matching all read one consistent sample.
 */
using UnityEngine;

namespace ZendeVik.RagGen
{
    public readonly struct RagdollBonePose
    {
        public Vector3 WorldPosition { get; }
        public Quaternion WorldRotation { get; }
        public Quaternion LocalRotation { get; }

        public RagdollBonePose(Vector3 worldPosition, Quaternion worldRotation, Quaternion localRotation)
        {
            WorldPosition = worldPosition;
            WorldRotation = worldRotation;
            LocalRotation = localRotation;
        }
    }
}
