using System;
using System.Collections.Generic;
using Devart.ReviewAssistant.Contracts;

namespace Devart.ReviewAssistant.Api
{
  /// <summary>
  /// Describes set of parameters for getting reviews.
  /// </summary>
  public sealed class ReviewsParameters : ParametersBase
  {
    private List<string> projectNames;
    private DateTime createSince;
    private DateTime createTill;
    private DateTime modifySince;
    private DateTime modifyTill;
    private List<string> status;
    private List<string> userNames;
    private List<string> roles;
    private List<string> titles;
    private List<string> comments;
    private List<string> revisions;
    private bool isVerboseMode;
    private int? limit;

    /// <summary>
    /// Initializes a new instance of the ReviewParameters class.
    /// </summary>
    public ReviewsParameters()
    {
      this.Project = new List<string>();
      this.User = new List<string>();
      this.Role = new List<string>();
      this.Title = new List<string>();
      this.Comment = new List<string>();
      this.Revision = new List<string>();
      this.Status = new List<string>();
    }   

    /// <summary>
    /// Gets collection of projects names to query.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Now it is hard to do it without generic list.")]
    [OptionAttribute("project", "pr")]
    public List<string> Project
    {
      get 
      { 
        return this.projectNames; 
      }

      private set
      {
        this.projectNames = value; 
      }
    }

    /// <summary>
    /// Gets or sets time of revisions creation since which program should show only newer ones.
    /// </summary>
    [OptionAttribute("CreatedSince", "cs")]
    public DateTime CreatedSince
    {
      get 
      { 
        return this.createSince; 
      }

      set 
      {
        this.createSince = value; 
      }
    }

    /// <summary>
    /// Gets or sets time of revisions creation till which program should show only older ones.
    /// </summary>
    [OptionAttribute("CreatedTill", "ct")]
    public DateTime CreatedTill
    {
      get 
      { 
        return this.createTill; 
      }

      set 
      {
        this.createTill = value; 
      }
    }

    /// <summary>
    /// Gets or sets time of revisions modification since which program should show only newer ones.
    /// </summary>
    [OptionAttribute("ModifiedSince", "ms")]
    public DateTime ModifiedSince
    {
      get 
      { 
        return this.modifySince; 
      }

      set 
      {
        this.modifySince = value; 
      }
    }

    /// <summary>
    /// Gets or sets time of revisions modification till which program should show only older ones. 
    /// </summary>
    [OptionAttribute("ModifiedTill", "mt")]
    public DateTime ModifiedTill
    {
      get 
      { 
        return this.modifyTill; 
      }

      set 
      {
        this.modifyTill = value; 
      }
    }

    /// <summary>
    /// Gets collection of revisions status.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Now it is hard to do it without generic list.")]
    [OptionAttribute("status", "st")]
    public List<string> Status
    {
      get 
      { 
        return this.status; 
      }

      private set 
      {
        this.status = value; 
      }
    }

    /// <summary>
    /// Gets collection of users names related to revisions.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Now it is hard to do it without generic list.")]
    [OptionAttribute("user", "u")]
    public List<string> User
    {
      get 
      { 
        return this.userNames; 
      }

      private set 
      {
        this.userNames = value; 
      }
    }

    /// <summary>
    /// Gets collection of users roles.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Now it is hard to do it without generic list.")]
    [OptionAttribute("role")]
    public List<string> Role
    {
      get 
      { 
        return this.roles; 
      }

      private set 
      {
        this.roles = value; 
      }
    }

    /// <summary>
    /// Gets collection of fragments that should present in revision title.
    /// </summary>
    [OptionAttribute("title", "t")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Now it is hard to do it without generic list.")]
    public List<string> Title
    {
      get 
      { 
        return this.titles; 
      }

      private set 
      {
        this.titles = value; 
      }
    }

    /// <summary>
    /// Gets collection of fragments that should present in full text of at least one comment related to revision.
    /// </summary>
    [OptionAttribute("comment", "c")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Now it is hard to do it without generic list.")]
    public List<string> Comment
    {
      get 
      { 
        return this.comments; 
      }

      private set 
      {
        this.comments = value; 
      }
    }

    /// <summary>
    /// Gets collection of revisions identificators.
    /// </summary>
    [OptionAttribute("revision", "r")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Now it is hard to do it without generic list.")]
    public List<string> Revision
    {
      get 
      { 
        return this.revisions; 
      }

      private set 
      {
        this.revisions = value; 
      }
    }

    /// <summary>
    /// Gets or sets flag that indicates whether the command should provide full information about reviews.
    /// </summary>
    [OptionAttribute("verbose", "v")]
    public bool VerboseMode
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
    /// Gets or sets maximum revision count to query.
    /// </summary>
    [OptionAttribute("limit")]
    public int? Limit
    {
      get 
      { 
        return this.limit; 
      }

      set
      {
        this.limit = value; 
      }
    }
  }
}
