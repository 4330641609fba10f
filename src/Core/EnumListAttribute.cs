using System;
using UnityEngine;

namespace Core
{
    // Marks a serialized list or array whose entries stand one for each value of an enum, so the
    // inspector labels entry i with the enum's i-th name.
    public class EnumListAttribute : PropertyAttribute
    {
        public readonly Type enumType;

        public EnumListAttribute(Type enumType)
        {
            this.enumType = enumType;
        }
    }
}
