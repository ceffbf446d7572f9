/*
 * Converts enum values to their Description attribute text and parses such text back, falling back
 * to member names when a description is absent or does not match.
 */
using System;
using System.Reflection;
using System.ComponentModel;

namespace WelviZa.Cleaner
{
    sealed class EnumDescriptionHelper
    {
        private EnumDescriptionHelper() { }

        internal static string GetDescription(System.Enum value)
        {         
            // Reads the field named after the value and returns its first Description; without
            // one, the member name is returned.
            var attributes = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];
            if (attributes.Length > 0)
                return attributes[0].Description;
            else
                return value.ToString();
        }

        internal static object ParseEnum(Type enumType, string value)
        {         
            return ParseEnumIgnoreCase(enumType, value, false);
        }

        internal static object ParseEnumIgnoreCase(Type enumType, string value, bool ignoreCase)
        {
            if (ignoreCase)
                value = value.ToLower();

            // Descriptions are checked before names, so the first member whose description equals
            // the input wins.
            foreach (System.Enum enumValue in System.Enum.GetValues(enumType))
            {
                string description = GetDescription(enumValue);
                if (ignoreCase)
                    description = description.ToLower();

                if (description == value)
                    return enumValue;
            }

            // Input matching no description goes to Enum.Parse, which throws unless it is a member
            // name or number.
            return System.Enum.Parse(enumType, value, ignoreCase);
        }
    } 
}
