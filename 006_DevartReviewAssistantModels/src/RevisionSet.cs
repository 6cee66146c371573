/*
 * Holds an ordered list of revision ids, parsed from a semicolon-separated string or given
 * directly, with accessors for the first and last id.
 */
using System;
using System.Linq;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Models
{
  public class RevisionSet
  {
    private readonly string[] _revisionIds;

    public RevisionSet(string[] revisionIds)
    {
      _revisionIds = revisionIds;
    }

    public RevisionSet(string text)
    {
      // Null or empty text gives an empty set. Split keeps empty parts, so "a;;b" yields three
      // ids.
      if (string.IsNullOrEmpty(text))
        _revisionIds = new string[0];
      else
        _revisionIds = text.Split(';');
    }

    public string[] RevisionIds
    {
      get { return _revisionIds; }
    }

    public bool IsSpecified
    {
      get { return _revisionIds.Length > 0; }
    }

    public string FirstRevision
    {
      // Returns an empty string for an empty set, and IsShelveset passes that to
      // VCShelveset.Parse.
      get { return _revisionIds.Length > 0 ? _revisionIds[0] : string.Empty; }
    }

    public string LastRevision
    {
      get { return _revisionIds.Length > 0 ? _revisionIds[_revisionIds.Length - 1] : string.Empty; }
    }

    public override string ToString()
    {
      // An empty set yields null rather than an empty string.
      return _revisionIds.Length == 0 ? null : string.Join(Constants.Semicolon, _revisionIds);
    }

    public bool IsShelveset()
    {
      return VCShelveset.Parse(FirstRevision) != null;
    }
  }
}
