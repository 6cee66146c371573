/*
 * Registers the replication Windows service with the setup tools, which find this class through
 * RunInstaller. InitializeComponent builds a process installer that runs the service as
 * LocalSystem and a service installer that sets its name, description and delayed automatic start.
 * It then adds both to Installers, and an event log entry follows a successful install.
 */
using System.ComponentModel;
using System.ServiceProcess;
using System.Configuration.Install;
using Devart.ReviewAssistant.Common;

/// <summary>
/// Represents a "MSReviewReplication" installer.
/// </summary>
[RunInstaller(true)]
public sealed class ReviewServiceInstaller : Installer {

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private IContainer components = null;

    /// <summary>
    /// Installs a "MSReviewReplication" service.
    /// </summary>
    private ServiceProcessInstaller serviceProcessInstaller;
    /// <summary>
    /// Holds the service name, description and start mode, while the process installer above sets
    /// only the account.
    /// </summary>
    private ServiceInstaller serviceInstaller;

    /// <summary>
    /// Initializes a new instance of the <see cref="ReviewServiceInstaller"/> class.
    /// </summary>
    public ReviewServiceInstaller() {
        InitializeComponent();
    }

    /// <inheritdoc cref="Installer.OnAfterInstall" />
    protected override void OnAfterInstall(System.Collections.IDictionary savedState) {
        // The base handlers run first, so the log entry is written only after they finish without
        // throwing.
        base.OnAfterInstall(savedState);

        EventLogger.WriteEntry("MSReviewReplication is installed.");
    }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing) {
        if (disposing && (components != null)) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
        this.serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
        this.serviceInstaller = new System.ServiceProcess.ServiceInstaller();
        //
        // serviceProcessInstaller
        //
        this.serviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
        this.serviceProcessInstaller.Password = null;
        this.serviceProcessInstaller.Username = null;
        //
        // serviceInstaller
        //
        this.serviceInstaller.Description = "Quickly finds and replicates all of the code reviews in TFS to the Review Assistan" +
            "t database";
        this.serviceInstaller.DisplayName = "MSReviewReplication";
        this.serviceInstaller.ServiceName = "MSReviewReplication";
        this.serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
        this.serviceInstaller.DelayedAutoStart = true;

        // 
        // ProjectInstaller
        //
        this.Installers.AddRange(new System.Configuration.Install.Installer[] {
        this.serviceProcessInstaller,
        this.serviceInstaller});

    }

    #endregion

}
