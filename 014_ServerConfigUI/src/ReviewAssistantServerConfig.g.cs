using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using Microsoft.Win32;
using Devart.ReviewAssistant.Common;


[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal sealed class Resources2 {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    internal Resources2() {
    }
    
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if ((resourceMan == null)) {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(StringDecoder.DecodeString(1959056852), typeof(Resources2).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }
    
    internal static global::System.Globalization.CultureInfo GetResourceCulture() {
        return resourceCulture;
    }
    
    internal static void SetResourceCulture(global::System.Globalization.CultureInfo value) {
        resourceCulture = value;
    }

    internal static string GetResourceString() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(1959055878), resourceCulture);
    }
}

public sealed class ProductInfo {
    
    private string _programsKey;
    
    private global::System.Version _productVersion;
    
    private string _uninstallKey;
    
    public ProductInfo() {
    }
    
    public string GetName() {
        return this._programsKey;
    }
    
    public void SetName(string value) {
        this._programsKey = value;
    }
    
    public global::System.Version GetMinimumVersion() {
        return this._productVersion;
    }
    
    public void SetMinimumVersion(global::System.Version value) {
        this._productVersion = value;
    }
    
    public string GetRegistryValueName() {
        return this._uninstallKey;
    }
    
    public void SetRegistryValueName(string value) {
        this._uninstallKey = value;
    }

    // The LocalDB connection string: {0} is the instance (the registry value name), {1} the .mdf file.
    // "(localdb)" is the prefix MsSqlDatabaseHelper.IsLocalDb tests for.
    public string DbConnectionStringFormat {
        get {
            return "Data Source=(localdb)\\{0};AttachDbFilename={1};Integrated Security=True";
        }
    }
}

/// <summary>
/// App
/// </summary>
public sealed class App : global::System.Windows.Application {
    
    public App() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public void SetStartupUri() {
        this.StartupUri = new global::System.Uri(StringDecoder.DecodeString(1959056317), global::System.UriKind.Relative);
    }

    /// <summary>
    /// Application Entry Point.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [global::System.STAThreadAttribute()]
    public static void Main() {
        App app = new App();
        app.SetStartupUri();
        app.Run();
    }
}

public static class ProductCatalog {
    
    private static List<ProductInfo> _productInfos;
    
    static ProductCatalog() {
        List<ProductInfo> prods = new List<ProductInfo>();
        ProductInfo first = new ProductInfo();
        first.SetName(StringDecoder.DecodeString(1959055921));
        first.SetMinimumVersion(new Version(StringDecoder.DecodeString(1959055912)));
        first.SetRegistryValueName(StringDecoder.DecodeString(1959055942));
        prods.Add(first);
        ProductInfo second = new ProductInfo();
        second.SetName(StringDecoder.DecodeString(1959055995));
        second.SetMinimumVersion(new Version(StringDecoder.DecodeString(1959056018)));
        second.SetRegistryValueName(StringDecoder.DecodeString(1959055942));
        prods.Add(second);
        ProductInfo third = new ProductInfo();
        third.SetName(StringDecoder.DecodeString(1959056000));
        third.SetMinimumVersion(new Version(StringDecoder.DecodeString(1959056059)));
        third.SetRegistryValueName(StringDecoder.DecodeString(1959056041));
        prods.Add(third);
        _productInfos = prods;
    }
    
    public static void LaunchSetup() {
        string installerPath = Path.Combine(ProductPaths.ProgramFilesAppFolder, StringDecoder.DecodeString(1959056067));
        Process.Start(installerPath, StringDecoder.DecodeString(1959056099));
    }
    
    public static void StopService() {
        ServiceController controller = GetService();
        if (((controller == null) 
                    || (controller.Status == ServiceControllerStatus.Stopped))) {
            return;
        }
        if (controller.Status != ServiceControllerStatus.StopPending) {
            controller.Stop();
        }
        controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
    }
    
    public static ProductInfo FindInstalledProduct() {
        string desKey = StringDecoder.DecodeString(1959056104);
        foreach (ProductInfo item in _productInfos) {
            Version version = null;
            object productVersion = Registry.GetValue(desKey.Replace(StringDecoder.DecodeString(1959056241), item.GetName()), StringDecoder.DecodeString(1959056236), null);
            bool convertResult = (productVersion == null) ? false : Version.TryParse(productVersion.ToString(), out version);
            if ((convertResult && (version >= item.GetMinimumVersion()))) {
                return item;
            }
        }
        return null;
    }
    
    private static ServiceController GetService() {
        foreach (ServiceController service in ServiceController.GetServices()) {
            if ((service.ServiceName == StringDecoder.DecodeString(1959056281))) {
                return service;
            }
        }
        return null;
    }
}
