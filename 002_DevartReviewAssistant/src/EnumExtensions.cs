/*
 * The description of an enum value as an extension (VCLoginViewModel calls
 * authenticationMode.GetEnumDescription()); the text comes from Devart.Common.EnumHelper.
 */
using System;
using Devart.Common;

namespace Devart.ReviewAssistant
{
    internal static class EnumExtensions
    {
        public static string GetEnumDescription(this Enum value)
        {
            return EnumHelper.GetEnumDescription(value);
        }
    }
}
