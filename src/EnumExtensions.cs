/*
 * Turns enum values into display text from their Description attribute, and parses text back into
 * enum values.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace ObbeNia
{
    public static class EnumExtensions
    {
        public static string ToDescription(this Enum en)
        {
            // ToString gives the member name for a declared value. For an undeclared number or a
            // flag combination it gives text such as "3" or "A, B"; no field matches, and that
            // text is returned as is.
            var memInfo = en.GetType().GetTypeInfo().GetDeclaredField(en.ToString());
            if (memInfo != null)
            {
                DescriptionAttribute descriptionAttr = (DescriptionAttribute)memInfo.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault();
                if (descriptionAttr != null)
                {
                    return descriptionAttr.Description;
                }
            }
            return en.ToString();
        }

        public static T ParseEnum<T>(this string value)
        {
            // Matching ignores case. A name not found in T throws, and T must be an enum type or
            // Enum.Parse throws.
            return (T)Enum.Parse(typeof(T), value, true);
        }
    }
}
