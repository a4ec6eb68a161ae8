/*
 * Field attribute with an overridable hook; in this base form the hook returns the given value
 * unchanged and ignores the type and context arguments.
 */
using UnityEngine;

namespace ZendeVik.ComponentAssignment
{
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class AttributeAttach : PropertyAttribute
    {
        public virtual Object UpdateAttribute(Object propertyValue, System.Type type, GameObject context)
        {
            return propertyValue;
        }
    }
}
