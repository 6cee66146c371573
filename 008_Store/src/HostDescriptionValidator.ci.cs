/*
 * Validates a repository's host and description, adding one message for each missing value, and
 * checks the working directory only when one is set.
 */
using System.Collections.Generic;
using Devart.ReviewAssistant.Models;

internal sealed class HostDescriptionValidator : IRepositoryListHandler
{
  public HostDescriptionValidator() { }

  public void ProcessRepository(Repository repository, IList<string> result)
  {
    if (string.IsNullOrEmpty(repository.Info.Host))
      result.Add("Host is not setuped");
    if (string.IsNullOrEmpty(repository.Description))
      result.Add("Name is not specified");
    // An empty working directory is skipped rather than reported.
    if (!string.IsNullOrEmpty(repository.WorkingDirectory))
      new WorkingDirectoryValidator().ProcessRepository(repository, result);
  }
}
