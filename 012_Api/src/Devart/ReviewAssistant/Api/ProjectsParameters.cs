using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Devart.ReviewAssistant.Api
{
  /// <summary>
  /// Describes set of parameters for showing projects.
  /// </summary>
  public sealed class ProjectsParameters : ParametersBase
  {
    private bool isVerboseMode;
    private List<string> projects;

    /// <summary>
    /// Initializes a new instance of a ProjectsParameters class.
    /// </summary>
    public ProjectsParameters()
    {
      this.Init(new List<string>());
    }

    /// <summary>
    /// Gets or sets flag that indicates whether the command should provide full information about projects.
    /// </summary>
    [OptionAttribute("verbose", "v")]
    public bool IsVerbose 
    { 
      get 
      { 
        return this.isVerboseMode; 
      } 
      
      set 
      { 
        this.isVerboseMode = value; 
      } 
    }

    /// <summary>
    /// Gets collection of projects names to query.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Now it is hard to do it without generic list.")]
    [OptionAttribute("project", "pr")]
    public List<string> Projects
    {
      get
      {
        return this.projects;
      }
    }

    private void Init(List<string> projects)
    {
      this.projects = projects;
    }
  }
}
