/*
 * Turns enum values into display text taken from their DescriptionAttribute, or else their name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Devart.Common
{
    public class EnumHelper
    {
        public EnumHelper() {
        }

        /// <summary>
        /// One entry per value Enum.GetValues returns, in its order.
        /// </summary>
        public static IEnumerable<string> GetEnumDescriptions(Type enumType) {
            List<string> result = new List<string>();
            foreach (Enum enumValue in Enum.GetValues(enumType)) {
                result.Add(GetEnumDescription(enumValue));
            }
            return result;
        }

        public static string GetEnumDescription(Enum value) {
            // Finds the field by the name ToString gives, so the value must equal a single
            // declared member; a combined or undefined value has no such field.
            object[] attributes = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length > 0) {
                return ((DescriptionAttribute)attributes[0]).Description;
            }
            return value.ToString();
        }
    }
}
