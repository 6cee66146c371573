using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using SmtpSinkStandIn;
using Xunit;

namespace Devart.ReviewAssistant.Tests
{
  /// <summary>
  /// The SMTP sink (stubs/SmtpSink) on a free port of 127.0.0.1 and the real server (ServerFixture) whose mail
  /// settings point at it, with the project P, its owner Alice and its member Bob (the trial allows 3 users).
  /// </summary>
  public sealed class MailFixture : IDisposable
  {
    public const string FromAddress = "review@example.com";

    public MailFixture()
    {
      Folder = Path.Combine(Path.GetTempPath(), "ra-mail-" + Guid.NewGuid().ToString("N"));
      Sink = new SmtpSink(0, Folder);
      Sink.Start();
      try
      {
        Server = new ServerFixture(string.Format(
          "  <MailFromAddress>{0}</MailFromAddress>\n  <MailServer>127.0.0.1</MailServer>\n  <MailPort>{1}</MailPort>\n" +
          "  <MailTimeout>10</MailTimeout>\n  <MailLoggingLevel>2</MailLoggingLevel>\n", FromAddress, Sink.Port));
      }
      catch
      {
        Sink.Stop();
        throw;
      }

      ProjectId = Guid.NewGuid();
      Alice = NewUser("alice", "Alice Owner");
      Bob = NewUser("bob", "Bob Reviewer");
      var project = new ProjectInfo
      {
        Project = new Project { Id = ProjectId, Name = "P" },
        Users = new[]
        {
          new ProjectUser { Id = Guid.NewGuid(), ProjectId = ProjectId, UserId = Alice.Id, Role = ProjectRole.Owner },
          new ProjectUser { Id = Guid.NewGuid(), ProjectId = ProjectId, UserId = Bob.Id, Role = ProjectRole.Member }
        },
        Repositories = new Repository[0]
      };
      OperationResult result = Call(s => s.SendHierarchy(Server.AdminLoginInfo,
        new HierarchyData { Users = new[] { Alice, Bob }, Projects = new[] { project } }));
      Assert.True(result.IsOk, result.ToString());
    }

    public SmtpSink Sink { get; private set; }
    public string Folder { get; private set; }
    public ServerFixture Server { get; private set; }
    public Guid ProjectId { get; private set; }
    public User Alice { get; private set; }
    public User Bob { get; private set; }

    public static LoginInfo Login(User user)
    {
      return ServerFixture.Login(user.Name, user.Name + "-password");
    }

    public T Call<T>(Func<IReviewAssistantService, T> call)
    {
      IReviewAssistantService channel = Server.CreateChannel();
      try
      {
        return call(channel);
      }
      finally
      {
        ServerFixture.CloseChannel(channel);
      }
    }

    public void Dispose()
    {
      Server.Dispose();
      Sink.Stop();
      if (Directory.Exists(Folder))
        Directory.Delete(Folder, true);
    }

    private static User NewUser(string name, string fullName)
    {
      return new User
      {
        Id = Guid.NewGuid(),
        Name = name,
        FullName = fullName,
        Password = PasswordEncodeHelper.EncodePassword(name + "-password"),
        Email = name + "@example.com"
      };
    }
  }

  /// <summary>
  /// Notification mail: a review saved through the service queues a mail for its reviewer (MailQueueEntries), the
  /// server's MailQueueService sends the queue through SMTP (its pass runs once a minute) and removes what it sent.
  /// </summary>
  public class MailTests : IClassFixture<MailFixture>
  {
    // The queue's pass comes once a minute; give it one pass and some slack.
    private static readonly TimeSpan QueuePass = TimeSpan.FromSeconds(100);

    private readonly MailFixture mail;

    public MailTests(MailFixture mail)
    {
      this.mail = mail;
    }

    /// <summary>
    /// Alice saves a review with Bob as its reviewer: Bob gets its mail (Alice, the sender, gets none).
    /// </summary>
    private ReviewInfo SendReview(string title)
    {
      var review = new Review { Id = Guid.NewGuid(), Title = title, ProjectId = mail.ProjectId, AuthorId = mail.Alice.Id, ModeratorId = mail.Alice.Id };
      var reviewInfo = new ReviewInfo
      {
        Review = review,
        Repositories = new ReviewRepository[0],
        Editions = new ReviewEdition[0],
        FileItems = new FileItem[0],
        Reviewers = new[] { new Reviewer { Id = Guid.NewGuid(), ReviewId = review.Id, UserId = mail.Bob.Id } },
        Assignees = new[] { new ReviewAssignee { Id = Guid.NewGuid(), ReviewId = review.Id, UserId = mail.Alice.Id } },
        Watchers = new Watcher[0]
      };
      OperationResult result = mail.Call(s => s.SendReview(MailFixture.Login(mail.Alice), ref reviewInfo));
      Assert.True(result.IsOk, result.ToString());
      return reviewInfo;
    }

    private string QueueRow(Guid reviewId, Guid recipientId)
    {
      return string.Format("FROM MailQueueEntries WHERE ReferenceId = '{0}' AND RecipientId = '{1}'", reviewId, recipientId);
    }

    private long Count(string from)
    {
      return Convert.ToInt64(mail.Server.QueryScalar("SELECT COUNT(*) " + from));
    }

    private static bool WaitFor(Func<bool> condition, TimeSpan timeout)
    {
      DateTime deadline = DateTime.Now + timeout;
      while (!condition())
      {
        if (DateTime.Now > deadline)
          return false;
        Thread.Sleep(500);
      }
      return true;
    }

    /// <summary>
    /// The mails the sink received for the review (the queue's Remark header names the review).
    /// </summary>
    private List<ReceivedMail> ReceivedFor(Guid reviewId)
    {
      return Directory.GetFiles(mail.Folder, "*.eml").Select(ReceivedMail.Read)
        .Where(m => m.Header("Remark") == "Review#" + reviewId).ToList();
    }

    [Fact]
    public void TheReviewersMailCarriesTheReviewsTitleAndLinkAndLeavesTheQueue()
    {
      ReviewInfo review = SendReview("Mail review of the parser");

      Assert.True(WaitFor(() => ReceivedFor(review.Review.Id).Count > 0, QueuePass), "No mail came:\n" + mail.Server.Output);
      ReceivedMail received = ReceivedFor(review.Review.Id).Single();
      Assert.Equal("<bob@example.com>", received.Header("X-Envelope-To"));
      Assert.Equal("<" + MailFixture.FromAddress + ">", received.Header("X-Envelope-From"));
      Assert.Contains("Alice Owner (review)", received.Header("From"));
      Assert.Equal("P review: Mail review of the parser", received.Header("Subject"));
      Assert.Contains("Mail review of the parser", received.Body);
      // The link MailCreator makes from the server's URL: https, the project's name and the review's number.
      string link = string.Format("https://{0}/ra/server/review/P/{1}", new Uri(mail.Server.Url).Authority, review.Review.NumericId);
      Assert.Contains("<a href=\"" + link + "\">", received.Body);
      Assert.Contains("Bob Reviewer &lt;bob@example.com&gt;", received.Body);

      // The pass removes what it sent once it is through.
      Assert.True(WaitFor(() => Count(QueueRow(review.Review.Id, mail.Bob.Id)) == 0, TimeSpan.FromSeconds(20)));
      Assert.Empty(ReceivedFor(review.Review.Id).Where(m => m.Header("X-Envelope-To").Contains("alice")));
    }

    [Fact]
    public void AQuestionClosedIsMailedAsReadingCompleted()
    {
      ReviewInfo review = SendReview("Review with a question");
      var question = new Comment
      {
        Id = Guid.NewGuid(), ProjectId = mail.ProjectId, ReviewId = review.Review.Id, AuthorId = mail.Bob.Id,
        Text = "Why this way?", Type = CommentType.Question, Status = CommentStatus.Open, NumericId = -1
      };
      Dictionary<Guid, int> ids = null;
      OperationResult result = mail.Call(s => s.SendComments(MailFixture.Login(mail.Bob), new CommentsData { Comments = new[] { question } }, out ids));
      Assert.True(result.IsOk, result.ToString());
      question.NumericId = ids[question.Id];
      question.Status = CommentStatus.Closed;
      result = mail.Call(s => s.SendComments(MailFixture.Login(mail.Alice), new CommentsData { Comments = new[] { question } }, out ids));
      Assert.True(result.IsOk, result.ToString());

      Func<ReceivedMail> statusMail = () => ReceivedFor(review.Review.Id).FirstOrDefault(m => m.Body.Contains("Comment status changed"));
      Assert.True(WaitFor(() => statusMail() != null, QueuePass), "No mail came:\n" + mail.Server.Output);
      Assert.Contains(">Reading Completed</span>", statusMail().Body);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ARefusedConnectionOrAnUnavailableServerKeepsTheMailAndCountsTheAttempt(bool serverNotAvailable)
    {
      mail.Sink.Stop();
      // In place of the sink, a server that greets each connection with 421 (service not available) and closes it.
      var unavailable = new TcpListener(IPAddress.Loopback, mail.Sink.Port);
      byte[] greeting = Encoding.ASCII.GetBytes("421 4.3.2 Not available\r\n");
      if (serverNotAvailable)
      {
        unavailable.Start();
        new Thread(() =>
        {
          try
          {
            while (true)
              using (TcpClient client = unavailable.AcceptTcpClient())
                client.GetStream().Write(greeting, 0, greeting.Length);
          }
          catch (SocketException)
          {
          }
        }) { IsBackground = true }.Start();
      }
      try
      {
        // A pass stops at the first of Bob's mails that fails, so the attempt may be counted on an earlier one.
        string bobsRows = string.Format("FROM MailQueueEntries WHERE RecipientId = '{0}'", mail.Bob.Id);
        string attempts = "SELECT COALESCE(SUM(NumberOfAttempts), 0) " + bobsRows;
        int attemptsBefore = Convert.ToInt32(mail.Server.QueryScalar(attempts));
        ReviewInfo review = SendReview("Review mailed while the SMTP server is down");
        string row = QueueRow(review.Review.Id, mail.Bob.Id);
        Assert.Equal(1, Count(row));

        Assert.True(WaitFor(() => Convert.ToInt32(mail.Server.QueryScalar(attempts)) > attemptsBefore, QueuePass),
          "No attempt was counted:\n" + mail.Server.Output);
        Assert.Equal(1, Count(row));
        var lastRetry = (DateTime)mail.Server.QueryScalar("SELECT MAX(LastRetry) " + bobsRows);
        Assert.True(lastRetry > DateTime.UtcNow.AddMinutes(-5), lastRetry.ToString());
        Assert.Empty(ReceivedFor(review.Review.Id));
      }
      finally
      {
        unavailable.Stop();
        mail.Sink.Start();
      }
    }

    /// <summary>
    /// A message as the sink wrote it: its headers (unfolded, encoded words decoded) and its body (transfer
    /// encoding undone).
    /// </summary>
    private sealed class ReceivedMail
    {
      private readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

      public string Body { get; private set; }

      public string Header(string name)
      {
        string value;
        return headers.TryGetValue(name, out value) ? value : null;
      }

      public static ReceivedMail Read(string file)
      {
        string text = File.ReadAllText(file, Encoding.GetEncoding(28591));
        int split = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
        var result = new ReceivedMail();
        foreach (string line in Regex.Split(text.Substring(0, split).Replace("\r\n ", " ").Replace("\r\n\t", " "), "\r\n"))
        {
          int colon = line.IndexOf(':');
          result.headers[line.Substring(0, colon)] = DecodeWords(line.Substring(colon + 1).Trim());
        }

        string body = text.Substring(split + 4);
        Match charsetMatch = Regex.Match(result.Header("Content-Type") ?? string.Empty, "charset=\"?([^\";]+)", RegexOptions.IgnoreCase);
        Encoding charset = charsetMatch.Success ? Encoding.GetEncoding(charsetMatch.Groups[1].Value) : Encoding.ASCII;
        string transfer = (result.Header("Content-Transfer-Encoding") ?? string.Empty).ToLowerInvariant();
        if (transfer == "base64")
          result.Body = charset.GetString(Convert.FromBase64String(body));
        else if (transfer == "quoted-printable")
          result.Body = charset.GetString(DecodeQuotedPrintable(body));
        else
          result.Body = body;
        return result;
      }

      private static byte[] DecodeQuotedPrintable(string text)
      {
        text = text.Replace("=\r\n", string.Empty);
        var bytes = new List<byte>();
        for (int i = 0; i < text.Length; i++)
        {
          if (text[i] == '=' && i + 2 < text.Length)
          {
            bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16));
            i += 2;
          }
          else
            bytes.Add((byte)text[i]);
        }
        return bytes.ToArray();
      }

      private static string DecodeWords(string value)
      {
        return Regex.Replace(value, @"=\?([^?]+)\?([BbQq])\?([^?]*)\?=\s*", m =>
        {
          Encoding encoding = Encoding.GetEncoding(m.Groups[1].Value);
          string data = m.Groups[3].Value;
          return m.Groups[2].Value.ToUpperInvariant() == "B"
            ? encoding.GetString(Convert.FromBase64String(data))
            : encoding.GetString(DecodeQuotedPrintable(data.Replace('_', ' ')));
        });
      }
    }
  }
}
