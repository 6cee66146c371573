/*
 * Declares a callback that receives a repository with a list of strings.
 */
using System.Collections.Generic;
using Devart.ReviewAssistant.Models;

interface IRepositoryListHandler
{
    void ProcessRepository(Repository repository, IList<string> values);
}
