using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.VersionControl;

namespace Devart.ReviewAssistant.Tests
{
  /// <summary>
  /// One repository per connector (git, hg, svn, p4), each made in a temp folder with two commits:
  /// 1 by ann "First change" adds a.txt, b.txt, r.txt; 2 by bob "Second change\n\nWith a body line."
  /// edits a.txt, deletes b.txt, moves r.txt to s.txt and adds c.txt. Svn moves by delete and add
  /// (no copy history); p4 is the stand-in under stubs/p4, whose submit records the working folder.
  /// </summary>
  public sealed class VersionControlTestRepos : IDisposable
  {
    public const string FirstMessage = "First change";
    public const string SecondMessage = "Second change\n\nWith a body line.";

    private readonly string root = Path.Combine(Path.GetTempPath(), "ra-vc-" + Guid.NewGuid().ToString("N"));
    private readonly Dictionary<string, Repo> repos = new Dictionary<string, Repo>();

    public VersionControlTestRepos()
    {
      Directory.CreateDirectory(root);
      Environment.SetEnvironmentVariable("P4STUB_ROOT", Path.Combine(root, "p4depots"));
    }

    public DateTime Started { get; } = DateTime.Now.AddMinutes(-1);

    public Repo Get(string kind)
    {
      Repo repo;
      if (!repos.TryGetValue(kind, out repo))
      {
        repo = Create(kind);
        repos.Add(kind, repo);
      }

      return repo;
    }

    public void Dispose()
    {
      foreach (Repo repo in repos.Values)
        repo.Connection.Dispose();
      try
      {
        foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
          File.SetAttributes(file, FileAttributes.Normal);
        Directory.Delete(root, true);
      }
      catch (IOException)
      {
      }
    }

    public sealed class Repo
    {
      public VCConnection Connection;
      public readonly List<string> Errors = new List<string>();
      public string MissingRevisionId;
      public string Folder;

      public string TempFile(string name)
      {
        return Path.Combine(Folder, "download-" + Guid.NewGuid().ToString("N") + "-" + name);
      }
    }

    private Repo Create(string kind)
    {
      string work = Path.Combine(root, kind, "work");
      Directory.CreateDirectory(work);
      var info = new RepositoryInfo();
      VCConnection connection;
      string missing = "99";

      switch (kind)
      {
        case "git":
          Run(work, "git", "init", "-q");
          Commit1(work);
          Run(work, "git", "add", "-A");
          Run(work, "git", "-c", "user.name=ann", "-c", "user.email=ann@example.org", "-c", "commit.gpgsign=false", "commit", "-q", "-F", MessageFile(kind, FirstMessage));
          Commit2(work, () => Run(work, "git", "mv", "r.txt", "s.txt"));
          Run(work, "git", "add", "-A");
          Run(work, "git", "-c", "user.name=bob", "-c", "user.email=bob@example.org", "-c", "commit.gpgsign=false", "commit", "-q", "-F", MessageFile(kind, SecondMessage));
          info.Type = RepositoryType.Git;
          connection = new GitConnection(info, work);
          missing = "0123456789abcdef0123456789abcdef01234567";
          break;

        case "hg":
          Run(work, "hg", "init");
          Commit1(work);
          Run(work, "hg", "add", "-q");
          Run(work, "hg", "commit", "-u", "ann <ann@example.org>", "-l", MessageFile(kind, FirstMessage));
          Commit2(work, () => Run(work, "hg", "mv", "r.txt", "s.txt"));
          Run(work, "hg", "addremove", "-q");
          Run(work, "hg", "commit", "-u", "bob <bob@example.org>", "-l", MessageFile(kind, SecondMessage));
          info.Type = RepositoryType.Mercurial;
          connection = new HgConnection(info, work);
          break;

        case "svn":
          string repository = Path.Combine(root, kind, "repository");
          Run(root, "svnadmin", "create", repository);
          string url = "file://" + repository.Replace('\\', '/');
          Run(root, "svn", "checkout", "-q", url, work);
          Commit1(work);
          Run(work, "svn", "add", "-q", "a.txt", "b.txt", "r.txt");
          Run(work, "svn", "commit", "-q", "--username", "ann", "-F", MessageFile(kind, FirstMessage));
          Commit2(work, () => File.Move(Path.Combine(work, "r.txt"), Path.Combine(work, "s.txt")));
          Run(work, "svn", "rm", "-q", "--keep-local", "b.txt", "r.txt");
          Run(work, "svn", "add", "-q", "c.txt", "s.txt");
          Run(work, "svn", "commit", "-q", "--username", "bob", "-F", MessageFile(kind, SecondMessage));
          info.Type = RepositoryType.SVN;
          info.Host = url;
          connection = new SvnConnection(info, work);
          break;

        case "p4":
          string host = "p4test-" + Guid.NewGuid().ToString("N").Substring(0, 8);
          string server = "tcp:" + host + ":1666";
          string p4 = FindP4StandIn();
          Commit1(work);
          Run(work, p4, "-p", server, "-u", "ann", "-c", "annws", "-d", work, "submit", "-d", FirstMessage);
          Commit2(work, () => File.Move(Path.Combine(work, "r.txt"), Path.Combine(work, "s.txt")));
          Run(work, p4, "-p", server, "-u", "bob", "-c", "bobws", "-d", work, "submit", "-d", SecondMessage);
          // From now on ann must log in: the connector sends the password on the standard input.
          Run(work, p4, "-p", server, "-u", "ann", "passwd", "-P", "secret");
          info.Type = RepositoryType.Perforce;
          info.Host = host;
          info.RemoteDirectory = "//depot";
          connection = new PerforceConnection(info, work);
          // The connector runs the client named by this setting (a folder holding p4.exe).
          connection.CommandLineClientFullPath = Path.GetDirectoryName(p4);
          break;

        default:
          throw new ArgumentException(kind);
      }

      var repo = new Repo { Connection = connection, MissingRevisionId = missing, Folder = Path.Combine(root, kind) };
      connection.Error += (sender, e) => repo.Errors.Add(e.Exception.Message);
      // The host's logon dialog: ann's password for p4; a failed attempt is recorded and cancelled.
      connection.LogOnInfoCreated += (sender, e) =>
      {
        e.LogOnInfo.User = "ann";
        e.LogOnInfo.Password = "secret";
      };
      connection.CredentialsRequired += (sender, e) =>
      {
        if (!string.IsNullOrEmpty(e.PreviousLogOnError))
        {
          repo.Errors.Add(e.PreviousLogOnError);
          e.Cancel = true;
        }
      };
      return repo;
    }

    private static void Commit1(string work)
    {
      File.WriteAllText(Path.Combine(work, "a.txt"), "one\n");
      File.WriteAllText(Path.Combine(work, "b.txt"), "bee\n");
      File.WriteAllText(Path.Combine(work, "r.txt"), "rename me\nand keep the content\n");
    }

    private static void Commit2(string work, Action move)
    {
      File.WriteAllText(Path.Combine(work, "a.txt"), "one\ntwo\n");
      File.Delete(Path.Combine(work, "b.txt"));
      move();
      File.WriteAllText(Path.Combine(work, "c.txt"), "new\n");
    }

    private string MessageFile(string kind, string message)
    {
      string file = Path.Combine(root, kind, "message-" + Guid.NewGuid().ToString("N") + ".txt");
      File.WriteAllText(file, message);
      return file;
    }

    /// <summary>
    /// stubs/p4/bin/&lt;configuration&gt;/p4.exe, found upwards from the test output (the tests
    /// project builds it through its project reference).
    /// </summary>
    private static string FindP4StandIn()
    {
      for (var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); folder != null; folder = folder.Parent)
      {
        string bin = Path.Combine(folder.FullName, "stubs", "p4", "bin");
        if (Directory.Exists(bin))
        {
          string exe = Directory.GetFiles(bin, "p4.exe", SearchOption.AllDirectories).OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault();
          if (exe != null)
            return exe;
        }
      }

      throw new FileNotFoundException("The p4 stand-in (stubs/p4) is not built.");
    }

    internal static string Run(string directory, string program, params string[] args)
    {
      var startInfo = new ProcessStartInfo(program, string.Join(" ", args.Select(Quote)))
      {
        WorkingDirectory = directory,
        UseShellExecute = false,
        RedirectStandardOutput = true,
        RedirectStandardError = true
      };
      using (Process process = Process.Start(startInfo))
      {
        var error = new StringBuilder();
        process.ErrorDataReceived += (sender, e) => error.AppendLine(e.Data);
        process.BeginErrorReadLine();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        if (process.ExitCode != 0)
          throw new InvalidOperationException(program + " " + string.Join(" ", args) + " failed: " + error + output);
        return output;
      }
    }

    private static string Quote(string arg)
    {
      return "\"" + arg.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }
  }
}
