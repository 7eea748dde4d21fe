/*
 * Returns the DescriptionAttribute text of an enum value's member, or an empty string when no such
 * attribute is found.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace selbeVio.Common.Utilities
{
    public static class EnumExtensions
    {
        public static string GetDescription(this Enum element)
        {
            Type type = element.GetType();


            // An undefined value's ToString is a number, which matches no member, so the result is
            // empty.
            MemberInfo[] memberInfo = type.GetMember(element.ToString());

            if (memberInfo != null && memberInfo.Length > 0)
            {
                object[] attributes = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute),
                    false);

                if (attributes != null && attributes.Length > 0)
                    return ((DescriptionAttribute)attributes[0]).Description;

            }


            return String.Empty;
        }
    }
}
