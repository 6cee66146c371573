/*
 * At start-up, makes one reflective call into a method of this assembly and then calls
 * LicenseNotifier.Initialize, in that order.
 */
using System;
using System.Configuration.Install;
using System.Reflection;
using System.ServiceProcess;

internal sealed class ReflectiveInvoker {
  public static void Initialize() {
    KickstartReflectionLoadAndJitTypeDefinitions();
    LicenseNotifier.Initialize();
  }

  private static void KickstartReflectionLoadAndJitTypeDefinitions() {
    foreach (Type type in typeof(ReflectiveInvoker).Assembly.GetTypes()) {
      // Scans the static non-public methods of every type in this assembly. It invokes the first
      // one that returns Guid and takes sbyte, ushort and uint, passes fixed arguments and ignores
      // the result. If no method matches, nothing happens, and any exception from the call arrives
      // wrapped in TargetInvocationException.
      foreach (MemberInfo memberInfo in type.FindMembers(MemberTypes.Method, BindingFlags.Static | BindingFlags.NonPublic, null, null))
      {
        MethodInfo methodInfo = (MethodInfo)memberInfo;
        if (methodInfo.ReturnParameter.ParameterType == typeof(Guid))
        {
          ParameterInfo[] parameters = methodInfo.GetParameters();
          if (parameters != null && parameters.Length == 3 && parameters[0].ParameterType == typeof(SByte) && parameters[1].ParameterType == typeof(UInt16) && parameters[2].ParameterType == typeof(UInt32))
          {
            methodInfo.Invoke(null, new Object[] { (SByte)12, (UInt16)124, (UInt32)325 });
            return; // only one method has needed argument types
          }
        }
      }
    }
  }
}
