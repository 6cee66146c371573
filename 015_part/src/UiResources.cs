#define CODE_ANALYSIS
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode()]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal sealed class UiResources {
  
  private static ResourceManager resourceMan;
  
  private static CultureInfo resourceCulture;
  
  [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
  internal UiResources() {
  }
  
  internal static ResourceManager GetResourceManager() {
    if (resourceMan == null) {
      resourceMan = new ResourceManager("Devart.ReviewAssistant.Common.RassHandler", typeof(UiResources).Assembly);
    }
    return resourceMan;
  }
  
  internal static CultureInfo GetResourceCulture() {
    return resourceCulture;
  }
  
  internal static void SetResourceCulture(CultureInfo value) {
    resourceCulture = value;
  }
  
  internal static string GetCaption() {
    return GetResourceManager().GetString("Caption", resourceCulture);
  }
  
  internal static string GetHelpHint() {
    return GetResourceManager().GetString("Msg3", resourceCulture);
  }
  
  internal static string GetErrorPrefix() {
    return GetResourceManager().GetString("Msg2", resourceCulture);
  }
  
  internal static string GetBusyMessage() {
    return GetResourceManager().GetString("Msg1", resourceCulture);
  }
}
