// Stand-in for the TFS client's check-in policy API (Microsoft.TeamFoundation.VersionControl.Client:
// IPolicy, PolicyBase, PolicyFailure, IPolicyEditArgs, IPendingCheckin and its parts), written from
// the project's callers in 009_TeamFoundation. Not Microsoft's code. The host (Visual Studio's
// Pending Changes) calls Initialize with the pending check-in and then Evaluate; PendingCheckin
// below is such a check-in made in code.
using System;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
  public interface IPolicy
  {
    string Type { get; }

    string TypeDescription { get; }

    string Description { get; }

    string InstallationInstructions { get; }

    bool CanEdit { get; }

    bool Edit(IPolicyEditArgs policyEditArgs);

    void Initialize(IPendingCheckin pendingCheckin);

    PolicyFailure[] Evaluate();

    void Activate(PolicyFailure failure);

    void DisplayHelp(PolicyFailure failure);
  }

  /// <summary>What the host passes to <see cref="IPolicy.Edit"/>; the project's policy reads none of it.</summary>
  public interface IPolicyEditArgs
  {
  }

  [Serializable]
  public abstract class PolicyBase : IPolicy
  {
    [NonSerialized]
    private IPendingCheckin pendingCheckin;

    public virtual bool CanEdit
    {
      get { return true; }
    }

    public abstract string Description { get; }

    public virtual string InstallationInstructions
    {
      get { return null; }
    }

    public abstract string Type { get; }

    public abstract string TypeDescription { get; }

    protected IPendingCheckin PendingCheckin
    {
      get { return pendingCheckin; }
    }

    public virtual void Initialize(IPendingCheckin pendingCheckin)
    {
      if (pendingCheckin == null)
        throw new ArgumentNullException("pendingCheckin");
      this.pendingCheckin = pendingCheckin;
    }

    public abstract bool Edit(IPolicyEditArgs policyEditArgs);

    public abstract PolicyFailure[] Evaluate();

    public virtual void Activate(PolicyFailure failure)
    {
    }

    public virtual void DisplayHelp(PolicyFailure failure)
    {
    }
  }

  public class PolicyFailure
  {
    public PolicyFailure(string message, IPolicy policy)
    {
      Message = message;
      Policy = policy;
    }

    public string Message { get; private set; }

    public IPolicy Policy { get; private set; }
  }

  public interface IPendingCheckin
  {
    IPendingCheckinPendingChanges PendingChanges { get; }

    IPendingCheckinWorkItems WorkItems { get; }
  }

  public interface IPendingCheckinPendingChanges
  {
    PendingChange[] CheckedPendingChanges { get; }

    Workspace Workspace { get; }
  }

  public interface IPendingCheckinWorkItems
  {
    WorkItemCheckinInfo[] CheckedWorkItems { get; }
  }

  /// <summary>
  /// A pending check-in made in code (no such class in the real client, where Visual Studio's
  /// Pending Changes provides it): the workspace, the changes and work items checked for check-in,
  /// and the services of the host, which a policy reaches by casting the check-in to IServiceProvider.
  /// </summary>
  public sealed class PendingCheckin : IPendingCheckin, IPendingCheckinPendingChanges, IPendingCheckinWorkItems, IServiceProvider
  {
    private readonly Workspace workspace;
    private readonly PendingChange[] checkedPendingChanges;
    private readonly WorkItemCheckinInfo[] checkedWorkItems;
    private readonly IServiceProvider serviceProvider;

    public PendingCheckin(Workspace workspace, PendingChange[] checkedPendingChanges, WorkItemCheckinInfo[] checkedWorkItems,
      IServiceProvider serviceProvider)
    {
      if (workspace == null)
        throw new ArgumentNullException("workspace");
      this.workspace = workspace;
      this.checkedPendingChanges = checkedPendingChanges ?? new PendingChange[0];
      this.checkedWorkItems = checkedWorkItems ?? new WorkItemCheckinInfo[0];
      this.serviceProvider = serviceProvider;
    }

    public IPendingCheckinPendingChanges PendingChanges
    {
      get { return this; }
    }

    public IPendingCheckinWorkItems WorkItems
    {
      get { return this; }
    }

    public Workspace Workspace
    {
      get { return workspace; }
    }

    public PendingChange[] CheckedPendingChanges
    {
      get { return (PendingChange[])checkedPendingChanges.Clone(); }
    }

    public WorkItemCheckinInfo[] CheckedWorkItems
    {
      get { return (WorkItemCheckinInfo[])checkedWorkItems.Clone(); }
    }

    public object GetService(Type serviceType)
    {
      return serviceProvider == null ? null : serviceProvider.GetService(serviceType);
    }
  }
}
