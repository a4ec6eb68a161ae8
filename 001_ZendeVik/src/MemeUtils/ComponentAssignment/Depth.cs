/*
 * Enum with three values: Self, Child and Parent.
 */
using UnityEngine;

namespace MemeUtils.ComponentAssignment
{
    public enum Depth
    {
        Self,
        Child,
        Parent
    }
}
