/*
 * Checks a repository by running only the working-directory validation and adds any resulting
 * message to the caller's list.
 */
using System.Collections.Generic;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.VersionControl;

internal sealed class ForwardingValidator : IRepositoryListHandler
{
  public ForwardingValidator() { }

  public void ProcessRepository(Repository repository, IList<string> result)
  {
    new WorkingDirectoryValidator().ProcessRepository(repository, result);
  }
}
