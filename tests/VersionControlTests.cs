using System;
using System.IO;
using System.Linq;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.VersionControl;
using Xunit;

namespace Devart.ReviewAssistant.Tests
{
  /// <summary>
  /// The four command-line connectors of 010 against repositories made by VersionControlTestRepos:
  /// git, Mercurial and Subversion (file:// URL) through their clients, Perforce through the p4
  /// stand-in under stubs/p4.
  /// </summary>
  public class VersionControlTests : IClassFixture<VersionControlTestRepos>
  {
    private readonly VersionControlTestRepos repos;

    public VersionControlTests(VersionControlTestRepos repos)
    {
      this.repos = repos;
    }

    public static TheoryData<string> Connectors
    {
      get { return new TheoryData<string> { "git", "hg", "svn", "p4" }; }
    }

    [Theory]
    [MemberData(nameof(Connectors))]
    public void ListsBothRevisionsWithAuthorDateAndMessage(string kind)
    {
      VCRevision[] revisions = GetRevisions(repos.Get(kind));

      Assert.Equal(2, revisions.Length);
      VCRevision first = revisions.Single(r => Text(r.Description) == VersionControlTestRepos.FirstMessage);
      VCRevision second = revisions.Single(r => Text(r.Description) == VersionControlTestRepos.SecondMessage);
      Assert.Equal("ann", first.Author);
      Assert.Equal("bob", second.Author);
      Assert.InRange(first.DateTime, repos.Started, DateTime.Now.AddMinutes(1));
      Assert.InRange(second.DateTime, first.DateTime, DateTime.Now.AddMinutes(1));
      Assert.NotEqual(first.Id, second.Id);
    }

    [Theory]
    [InlineData("git")]
    [InlineData("hg")]
    [InlineData("svn")]
    public void ListsTheRevisionsAfterAParentUpToADescendant(string kind)
    {
      VersionControlTestRepos.Repo repo = repos.Get(kind);
      VCRevision[] revisions = GetRevisions(repo);
      VCRevision first = revisions.Single(r => Text(r.Description) == VersionControlTestRepos.FirstMessage);
      VCRevision second = revisions.Single(r => Text(r.Description) == VersionControlTestRepos.SecondMessage);

      Assert.Equal(new[] { second.Id }, GetRevisions(repo, new VCRevisionsFilter(first.Id, second.Id, 0)).Select(r => r.Id));
    }

    [Fact]
    public void TakesPathsAndAuthorsWithCurlyBraces()
    {
      Assert.Empty(GetRevisions(repos.Get("git"), new VCRevisionsFilter(string.Empty, 0, string.Empty, "{ann}", "{a}.txt")));
      VersionControlTestRepos.Repo hg = repos.Get("hg");
      Assert.Equal(VCOperationResultType.Success, hg.Connection.GetCurrentRevision(Path.Combine(hg.Folder, "work", "{a}.txt")).ResultType);
    }

    [Fact]
    public void MercurialGivesTheParentOfARevision()
    {
      VersionControlTestRepos.Repo hg = repos.Get("hg");
      VCRevision[] revisions = GetRevisions(hg);
      VCRevision first = revisions.Single(r => Text(r.Description) == VersionControlTestRepos.FirstMessage);
      VCRevision second = revisions.Single(r => Text(r.Description) == VersionControlTestRepos.SecondMessage);

      Assert.Equal(first.Id, hg.Connection.GetParentRevisionId(second.Id).Value);
      Assert.Equal(string.Empty, hg.Connection.GetParentRevisionId(first.Id).Value);
    }

    [Fact]
    public void AMercurialClientBeforeVersion3ListsTheRevisions()
    {
      VersionControlTestRepos.Repo hg = repos.Get("hg");
      // This hg.exe reports version 2.9 and hands every other command to hg.
      string folder = Path.Combine(hg.Folder, "hg-2.9");
      Directory.CreateDirectory(folder);
      File.WriteAllText(Path.Combine(folder, "hg.exe"), "#!/bin/sh\nif [ \"$1\" = --version ]; then echo 'Mercurial Distributed SCM (version 2.9)'; else exec hg \"$@\"; fi\n");
      VersionControlTestRepos.Run(folder, "chmod", "+x", "hg.exe");
      using (var connection = new HgConnection(new RepositoryInfo { Type = RepositoryType.Mercurial }, Path.Combine(hg.Folder, "work")))
      {
        connection.CommandLineClientFullPath = folder;
        VCOperationResult<VCRevision[]> result = connection.GetRevisions(new VCRevisionsFilter(string.Empty));

        Assert.Equal(VCOperationResultType.Success, result.ResultType);
        Assert.Equal(2, result.Value.Length);
      }
    }

    [Theory]
    [MemberData(nameof(Connectors))]
    public void ListsTheChangedFilesOfEachRevision(string kind)
    {
      VersionControlTestRepos.Repo repo = repos.Get(kind);
      VCRevision[] revisions = GetRevisions(repo);
      VCRevision first = revisions.Single(r => Text(r.Description) == VersionControlTestRepos.FirstMessage);
      VCRevision second = revisions.Single(r => Text(r.Description) == VersionControlTestRepos.SecondMessage);

      Assert.Equal(new[] { "a.txt added", "b.txt added", "r.txt added" }, GetChanges(repo, first.Id));

      // git and hg report the move as s.txt added from r.txt; svn (moved without copy history)
      // and the p4 stand-in (its submit records the folder) as r.txt deleted and s.txt added.
      string[] expected = kind == "git" || kind == "hg"
        ? new[] { "a.txt modified", "b.txt deleted", "c.txt added", "s.txt added from r.txt" }
        : new[] { "a.txt modified", "b.txt deleted", "c.txt added", "r.txt deleted", "s.txt added" };
      Assert.Equal(expected, GetChanges(repo, second.Id));
    }

    [Theory]
    [MemberData(nameof(Connectors))]
    public void ReturnsFileContentAtEachRevision(string kind)
    {
      VersionControlTestRepos.Repo repo = repos.Get(kind);
      VCRevision[] revisions = GetRevisions(repo);
      VCRevision first = revisions.Single(r => Text(r.Description) == VersionControlTestRepos.FirstMessage);
      VCRevision second = revisions.Single(r => Text(r.Description) == VersionControlTestRepos.SecondMessage);

      Assert.Equal("one\n", Download(repo, "a.txt", first.Id));
      Assert.Equal("one\ntwo\n", Download(repo, "a.txt", second.Id));
      Assert.Equal("bee\n", Download(repo, "b.txt", first.Id));
      Assert.Equal("new\n", Download(repo, "c.txt", second.Id));
      Assert.Empty(repo.Errors);
    }

    [Theory]
    [MemberData(nameof(Connectors))]
    public void ReportsARevisionThatDoesNotExist(string kind)
    {
      VersionControlTestRepos.Repo repo = repos.Get(kind);
      repo.Errors.Clear();

      VCOperationResult<VCRevisionChange[]> result = repo.Connection.GetChanges(repo.MissingRevisionId);

      // Connections without logon report CommonError through Error; those with logon (svn, p4)
      // hand the error to the logon dialog, which the test's handler cancels.
      Assert.Equal(kind == "svn" || kind == "p4" ? VCOperationResultType.Canceled : VCOperationResultType.CommonError, result.ResultType);
      Assert.Null(result.Value);
      Assert.Contains(repo.Errors, e => e.Contains(repo.MissingRevisionId));
      // p4 answers with a record whose data is the message.
      if (kind == "p4")
        Assert.Contains(repo.Errors, e => e.Contains("no such changelist"));
      repo.Errors.Clear();
    }

    private static VCRevision[] GetRevisions(VersionControlTestRepos.Repo repo, VCRevisionsFilter filter = null)
    {
      VCOperationResult<VCRevision[]> result = repo.Connection.GetRevisions(filter ?? new VCRevisionsFilter(string.Empty));
      Assert.True(result.ResultType == VCOperationResultType.Success, string.Join("\n", repo.Errors));
      return result.Value;
    }

    private static string[] GetChanges(VersionControlTestRepos.Repo repo, string revisionId)
    {
      VCOperationResult<VCRevisionChange[]> result = repo.Connection.GetChanges(revisionId);
      Assert.True(result.ResultType == VCOperationResultType.Success, string.Join("\n", repo.Errors));
      return result.Value
        .Select(c => c.RelativeFilePath + " " + Operation(c.ChangeType) + (string.IsNullOrEmpty(c.OldRelativeFilePath) ? string.Empty : " from " + c.OldRelativeFilePath))
        .OrderBy(c => c, StringComparer.Ordinal)
        .ToArray();
    }

    private static string Download(VersionControlTestRepos.Repo repo, string file, string revisionId)
    {
      string target = repo.TempFile(file);
      Assert.Equal(VCOperationResultType.Success, repo.Connection.DownloadFileTo(file, revisionId, target));
      Assert.True(File.Exists(target), file + " at " + revisionId + " was not written. " + string.Join("\n", repo.Errors));
      return File.ReadAllText(target);
    }

    private static string Operation(FileItemOperation operation)
    {
      // FileItemOperation has several names per value, so ToString can't be relied on.
      if (operation == FileItemOperation.Added)
        return "added";
      return operation == FileItemOperation.Removed ? "deleted" : "modified";
    }

    private static string Text(string message)
    {
      return message.Replace("\r\n", "\n");
    }
  }
}
