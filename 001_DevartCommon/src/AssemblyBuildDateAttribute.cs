/*
 * Assembly-level attribute storing a build date given as year, month and day, with a helper that
 * reads it back from an assembly.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Devart.Common {
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
    public sealed class AssemblyBuildDateAttribute : Attribute {
        private DateTime buildDate;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AssemblyBuildDateAttribute(int year, int month, int day) {
            // Time of day is midnight. An invalid date such as month 13 makes DateTime throw
            // ArgumentOutOfRangeException.
            this.buildDate = new DateTime(year, month, day);
        }

        public DateTime BuildDate {
            get { return this.buildDate; }
        }

        /// <summary>
        /// Returns the first matching attribute's date, or null when the assembly carries none. A
        /// null assembly throws.
        /// </summary>
        public static DateTime? GetAssemblyBuildDate(Assembly assembly) {
            if (assembly == null) {
                throw new ArgumentNullException("assembly");
            }
            foreach (object attribute in assembly.GetCustomAttributes(false)) {
                AssemblyBuildDateAttribute buildDateAttribute = attribute as AssemblyBuildDateAttribute;
                if (buildDateAttribute != null) {
                    return buildDateAttribute.BuildDate;
                }
            }
            return null;
        }
    }
}
