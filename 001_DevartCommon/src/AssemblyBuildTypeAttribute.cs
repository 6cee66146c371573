/*
 * Assembly-level attribute recording a BuildType value, with a static lookup that reads it back
 * from an assembly.
 */
using System;
using System.Reflection;

namespace Devart.Common {
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
    public sealed class AssemblyBuildTypeAttribute : Attribute {
        private readonly BuildType buildType;

        public AssemblyBuildTypeAttribute(BuildType buildType) {
            this.buildType = buildType;
        }

        public BuildType BuildType {
            get { return this.buildType; }
        }

        /// <summary>
        /// Scans the assembly's own attributes and takes the first AssemblyBuildTypeAttribute
        /// found. With none it returns BuildType.Release, so unmarked assemblies count as release
        /// builds. A null assembly throws ArgumentNullException.
        /// </summary>
        public static BuildType GetAssemblyBuildType(Assembly assembly) {
            if (assembly == null) {
                throw new ArgumentNullException("assembly");
            }
            BuildType result = BuildType.Release;
            foreach (object attribute in assembly.GetCustomAttributes(false)) {
                AssemblyBuildTypeAttribute buildTypeAttribute = attribute as AssemblyBuildTypeAttribute;
                if (buildTypeAttribute != null) {
                    result = buildTypeAttribute.BuildType;
                    break;
                }
            }
            return result;
        }
    }
}
