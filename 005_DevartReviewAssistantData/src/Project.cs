/*
 * Models a project that groups comments, member users and repositories. It has flags for a simple
 * workflow and for allowing reviews without reviewers, plus an optional link to a project on an
 * external server.
 */
using System;
using System.Collections.Generic;
using Devart.ReviewAssistant.Common;


namespace Devart.ReviewAssistant.Data
{
  public class Project : IDeletableDataModel, IIdDataModel, IRowInfoDataModel
  {
    public Project()
    {
      // Starts with an empty RowInfo, so the complex-type columns are never null on save.
      RowInfo = new RowInfo();
    }

    public virtual Guid Id { get; set; }
    public virtual string Name { get; set; }
    public virtual bool SimpleWorkflow { get; set; }
    public virtual string ExternalServerUrl { get; set; }
    public virtual string ExternalProjectId { get; set; }
    public virtual bool AllowReviewWithoutReviewers { get; set; }
    public virtual RowInfo RowInfo { get; set; }
    public virtual bool IsDeleted { get; set; }

    public virtual ICollection<Comment> Comments { get; set; }
    public virtual ICollection<ProjectUser> ProjectMembers { get; set; }
    public virtual ICollection<Repository> Repositories { get; set; }
  }
}
