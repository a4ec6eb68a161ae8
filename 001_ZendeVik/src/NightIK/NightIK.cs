/*
 * Base IK component whose virtual members do nothing and report no valid rig; subclasses supply
 * solving.
 */
using UnityEngine;

namespace ZendeVik.NightIK
{
   public class NightIK : MonoBehaviour
   {
      public Transform offset;

      public virtual bool IsValidIKRig { get; }

      public virtual void Solve() { }

      public virtual void UpdateSolverData() { }
   }
}
