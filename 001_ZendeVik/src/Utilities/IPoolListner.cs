/*
 * Interface with three callbacks named for an object being pooled, unpooled or instantiated.
 */
using UnityEngine;

namespace ZendeVik.Utilities
{
    public interface IPoolListner
    {
        void OnObjectPooled();
        void OnObjectUnPooled();
        void OnObjectInstantiated();
    }
}
