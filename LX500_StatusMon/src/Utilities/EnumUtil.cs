using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ElreVel.Utilities
{
    public static class EnumUtil
    {
        /// <summary>
        /// The enum's values in the order of their numbers.
        /// </summary>
        public static IEnumerable<T> ToEnumerable<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }

        /// <summary>
        /// The value's Description attribute, or its name when it has none.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            DescriptionAttribute description = (DescriptionAttribute)Attribute.GetCustomAttribute(
                value.GetType().GetField(value.ToString()), typeof(DescriptionAttribute));
            return description == null ? value.ToString() : description.Description;
        }
    }
}
