/*
 * Checks a repository's working directory and adds at most one message to the result list, either
 * for a blank path or for an invalid one.
 */
using System.Collections.Generic;
using Devart.Common;
using Devart.ReviewAssistant.Models;

internal sealed class WorkingDirectoryValidator : IRepositoryListHandler
{
  public WorkingDirectoryValidator() { }

  public void ProcessRepository(Repository repository, IList<string> result)
  {
    // A path of spaces only counts as blank here, so callers that test with IsNullOrEmpty still
    // pass "  " through, and it is reported as empty.
    if (string.IsNullOrWhiteSpace(repository.WorkingDirectory))
      result.Add(string.Format("Working directory for '{0}' repository is empty", repository.Description ?? string.Empty));
    else
    {
      if (!PathHelper.IsValidRootDirectory(repository.WorkingDirectory))
        result.Add(string.Format("Working directory '{0}' doesn't exist or is in unknown format", repository.WorkingDirectory));
    }
  }
}
