/*
 * Draws the transform hierarchy under rootBone as a stick skeleton in the scene view. It connects
 * each transform to each of its direct children with a gizmo line and marks both ends with small
 * spheres.
 */
using UnityEngine;

namespace ZendeVik.RagGen.Utilities
{
    public class SkeletonVisualizer : MonoBehaviour
    {
        public Transform rootBone;
        public Color skeletonColour = Color.blue;

        private void OnDrawGizmos()
        {
            Gizmos.color = skeletonColour;
            // Includes rootBone itself but skips inactive children; rootBone must be assigned.
            Transform[] children = rootBone.GetComponentsInChildren<Transform>();
            
            for(int i = 0; i < children.Length; i++)
            {
                DrawLineToChildren(children[i]);
            }
        }

        private void DrawLineToChildren(Transform activeTransform)
        {
            if (activeTransform.childCount == 0) return;

            for(int i = 0; i < activeTransform.childCount; i++)
            {
                Transform child = activeTransform.GetChild(i);
                // The parent's sphere is redrawn once for each child.
                Gizmos.DrawSphere(activeTransform.position, 0.01f);
                Gizmos.DrawSphere(child.position, 0.01f);
                Gizmos.DrawLine(activeTransform.position, child.position);
            }
        }
    }
}
