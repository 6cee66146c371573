/*
 * Holds a revision filter made of author, branch and revision limit, with value comparison and the
 * copy step that the model base uses. EmptyFilter is one shared instance with empty strings and a
 * limit of −1.
 */
#region Using directives

using System;
using Devart.ReviewAssistant.Models;

#endregion

namespace Devart.ReviewAssistant.Store
{
  public class RevisionFilter: ModelBase<RevisionFilter>
  {
    /// <summary>
    /// One shared object with public setters, so changing its properties changes EmptyFilter for
    /// every caller.
    /// </summary>
    private static RevisionFilter _emptyFilter = new RevisionFilter(String.Empty, String.Empty, -1);
    public static RevisionFilter EmptyFilter
    {
      get { return _emptyFilter; }
    }
    
    public RevisionFilter()
    { }

    public RevisionFilter(string author, string branch, int shownRevisionsCount)
    {
      Author = author;
      Branch = branch;
      RevisionLimit = shownRevisionsCount;
    }

    private string _author;
    public string Author
    {
      get { return _author; }
      set
      {
        _author = value;
      }
    }

    private string _branch;
    public string Branch
    {
      get { return _branch; }
      set
      {
        _branch = value;
      }
    }

    private int _revisionLimit;
    public int RevisionLimit
    {
      get { return _revisionLimit; }
      set
      {
        _revisionLimit = value;
      }
    }

    /// <summary>
    /// Compares all three fields by value. A null filter throws NullReferenceException.
    /// </summary>
    public bool IsEquals(RevisionFilter filter)
    {
      if ((Author != filter.Author) ||
          (Branch != filter.Branch) ||
          (RevisionLimit != filter.RevisionLimit)) 
        return false;
      return true;
    }

    /// <summary>
    /// Copies all three fields from obj.
    /// </summary>
    protected override void AssignInternal(RevisionFilter obj)
    {
      Author = obj.Author;
      Branch = obj.Branch;
      RevisionLimit = obj.RevisionLimit;
    }
  }
}
