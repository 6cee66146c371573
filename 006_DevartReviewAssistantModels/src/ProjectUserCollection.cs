/*
 * Adds lookup of a project membership by user id. It uses a dictionary built on the first lookup
 * and dropped whenever the collection raises Changed.
 */
using System;
using System.Collections.Generic;

namespace Devart.ReviewAssistant.Models
{
  public class ProjectUserCollection : ItemCollection<ProjectUser>
  {
    Dictionary<Guid, ProjectUser> dictionary;

    public ProjectUserCollection()
    {
      Changed += collection_Changed;
    }

    public ProjectUser GetProjectUser(Guid userId)
    {
      ProjectUser projectUser;

      if (dictionary == null)
      {
        dictionary = new Dictionary<Guid, ProjectUser>();
        foreach (ProjectUser currentProjectUser in this)
        {
          // Dictionary.Add throws ArgumentException if two items share a UserId.
          dictionary.Add(currentProjectUser.UserId, currentProjectUser);
        }
      }

      // Returns null when no item has that user id.
      dictionary.TryGetValue(userId, out projectUser);

      return projectUser;
    }

    void collection_Changed(object sender, EventArgs e)
    {
      dictionary = null;
    }
  }
}
