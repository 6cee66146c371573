/*
 * Checks a repository by running only the working-directory validation and appending messages to
 * the shared result list.
 */
using System.Collections.Generic;
using Devart.ReviewAssistant.Models;

internal sealed class DelegatingValidator : IRepositoryListHandler
{
  public DelegatingValidator() { }

  public void ProcessRepository(Repository repository, IList<string> result)
  {
    new WorkingDirectoryValidator().ProcessRepository(repository, result);
  }
}
