using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Data;

internal sealed partial class DatabaseSeeder
{
    private static readonly Guid _projectId = new Guid("{AB89A2EF-EC93-4F9F-9AD8-0A52F9F5E671}");
    private readonly ReviewAssistantContext _context;
    private readonly TimeSpan _step = new TimeSpan(0, 13, 17);
    private RowInfo _currentRowInfo;

    private static readonly Guid _alexOrlov = new Guid("{c56fa463-cdc4-40a5-b12d-34a0e8af74a2}");
    private static readonly Guid _denisVolkov = new Guid("{0758aa91-af77-4b24-a32d-837f3502e76d}");
    private static readonly Guid _borisLebedev  = new Guid("{ea97ef04-cf22-4b76-9f30-b5cf1db69ca7}");
    private static readonly Guid _glebKotov = new Guid("{5c2df361-8881-4ec9-8998-a68be0bf651b}");
    private static readonly Guid _egorZaitsev = new Guid("{eaf24224-ee15-4c35-bfe5-e73284df6ecd}");

    internal static Guid DefaultProjectId
    {
        get { return _projectId; }
    }

    static readonly Dictionary<Guid, Tuple<string, string>> _authors = new Dictionary<Guid, Tuple<string, string>>()
        {
            { _alexOrlov, Tuple.Create("AlexOrlov", "Алекс Орлов") },
            { _borisLebedev, Tuple.Create("BorisLebedev", "Борис Лебедев") },
            { _glebKotov, Tuple.Create("GlebKotov", "Глеб Котов") },
            { _denisVolkov, Tuple.Create("DenisVolkov", "Денис Волков") },
            { _egorZaitsev, Tuple.Create("EgorZaitsev", "Егор Зайцев") },
        };

    private DatabaseSeeder(ReviewAssistantContext context)
    {
        _context = context;
        var activityContext = ReviewHelpers.CreateWithNextCounter(context, DateTimeHelper.Now);
        _currentRowInfo = new RowInfo(new DateTime(2012, 06, 12, 11, 25, 0, DateTimeKind.Unspecified), new DateTime(2012, 06, 12, 11, 25, 0, DateTimeKind.Unspecified), activityContext.bsk());
    }

    public static void SeedDatabase(ReviewAssistantContext context)
    {
        var initializer = new DatabaseSeeder(context);
        initializer.GenerateDefaultData();
    }

    private RowInfo GetRowInfo()
    {
        return new RowInfo(_currentRowInfo.Created, _currentRowInfo.Modified, _currentRowInfo.Version);
    }

    private RowInfo GetNextRowInfo()
    {
        _currentRowInfo = new RowInfo(_currentRowInfo.Created.Add(_step), _currentRowInfo.Modified.Add(_step), _currentRowInfo.Version);
        return _currentRowInfo;
    }

    private void ClearDatabase(ReviewAssistantContext db, Project project)
    {
        var comments = db.Comments.Include(c => c.LogEntries.Select(le => le.NotifyQueueLogEntries))
            .Include(c => c.LogEntries.Select(le => le.MailQueueLogEntries))
            .Include(c => c.Positions)
            .Include(c => c.Replies)
            .Where(c => c.ProjectId == project.Id);

        foreach (var comment in comments.ToArray())
        {
            foreach (var logEntry in comment.LogEntries.ToArray())
            {
                foreach (var notifyQueueLogEntry in logEntry.NotifyQueueLogEntries.ToArray())
                {
                    db.NotifyQueueLogEntries.Remove(notifyQueueLogEntry);
                }
                foreach (var mailQueueLogEntry in logEntry.MailQueueLogEntries.ToArray())
                {
                    db.MailQueueLogEntries.Remove(mailQueueLogEntry);
                }

                db.LogEntries.Remove(logEntry);
            }

            foreach (var commentPosition in comment.Positions.ToArray())
            {
                db.CommentPositions.Remove(commentPosition);
            }

            foreach (var reply in comment.Replies.ToArray())
            {
                db.Replies.Remove(reply);
            }

            db.Comments.Remove(comment);
        }

        var reviews = db.Reviews
            .Include(r => r.Repositories.Select(rr => rr.Editions.Select(re => re.FileItems)))
            .Include(r => r.Reviewers)
            .Include(r => r.LogEntries.Select(le => le.NotifyQueueLogEntries))
            .Include(r => r.LogEntries.Select(le => le.MailQueueLogEntries))
            .Where(r => r.ProjectId == project.Id);

        foreach (var review in reviews.ToArray())
        {
            foreach (var repository in review.Repositories.ToArray())
            {
                foreach (var edition in repository.Editions.ToArray())
                {
                    foreach (var item in edition.FileItems.ToArray())
                    {
                        db.FileItems.Remove(item);
                    }

                    db.ReviewEditions.Remove(edition);
                }

                db.ReviewRepositories.Remove(repository);
            }

            foreach (var reviewer in review.Reviewers.ToArray())
            {
                db.Reviewers.Remove(reviewer);
            }

            foreach (var logEntry in review.LogEntries.ToArray())
            {
                foreach (var notifyQueueLogEntry in logEntry.NotifyQueueLogEntries.ToArray())
                {
                    db.NotifyQueueLogEntries.Remove(notifyQueueLogEntry);
                }

                foreach (var maliQueueLogEntry in logEntry.MailQueueLogEntries.ToArray())
                {
                    db.MailQueueLogEntries.Remove(maliQueueLogEntry);
                }

                db.LogEntries.Remove(logEntry);
            }

            db.Reviews.Remove(review);
        }

        foreach (var repository in project.Repositories.ToArray())
        {
            db.Repositories.Remove(repository);
        }

        foreach (var user in project.ProjectMembers.ToArray())
        {
            db.ProjectUsers.Remove(user);
        }

        db.Projects.Remove(project);
        db.SaveChanges();
    }

    private Project CreateProject()
    {
        var projectAdminId = GuidHelper.FixedAdminId;
        Project result = new Project()
                             {
                                 Id = DefaultProjectId,
                                 Name = "Default",
                                 RowInfo = GetNextRowInfo()
                             };
        _context.Projects.Add(result);

        var repository = new Repository()
                         {
                             Id = Guid.NewGuid(),
                             RowInfo = GetRowInfo(),
                             DefaultWorkingDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), string.Format(@"{0}", ProductPaths.ConfigFolderName)),
                             Project = result,
                             Description = "Default",
                         };

        _context.Repositories.Add(repository);

        var projectUsers = new List<Tuple<Guid, ProjectRole>>();
        projectUsers.Add(Tuple.Create(projectAdminId, global::Devart.ReviewAssistant.Common.ProjectRole.Owner));
        projectUsers.Add(Tuple.Create(_glebKotov, ProjectRole.Owner));
        projectUsers.Add(Tuple.Create(_alexOrlov, ProjectRole.Member));
        projectUsers.Add(Tuple.Create(_borisLebedev, ProjectRole.Member));
        projectUsers.Add(Tuple.Create(_denisVolkov, ProjectRole.Member));
        projectUsers.Add(Tuple.Create(_egorZaitsev, ProjectRole.Member));

        foreach (var projectUserPair in projectUsers)
        {
            var projectUser = new ProjectUser()
            {
                Id = Guid.NewGuid(),
                UserId = projectUserPair.Item1,
                Role = projectUserPair.Item2,
                ProjectId = _projectId,
                RowInfo = GetNextRowInfo()
            };
            _context.ProjectUsers.Add(projectUser);
        }

        var reviews = GenReviews();
        AddReviews(repository, reviews);
        var generalComments = GenGeneralComments();
        AddComments(null, repository, generalComments);

        _context.SaveChanges();

        return result;
    }

    private IEnumerable<ReviewSeed> GenReviews()
    {
        var result = new List<ReviewSeed>();

        var review = new ReviewSeed();
        review.SetTitle(@"Первый ревью, открытый");
        review.SetDescription(ResourceDecoder.GetText(-1621930159));
        review.SetStatus(ReviewStatus.Pending);
        review.SetAuthorId(_borisLebedev);
        review.SetModeratorId(_borisLebedev);
        review.GetFilePaths().Add(@"Devart.ReviewAssistant2008/Forms/NewReviewForm.Designer.cs");
        review.GetFilePaths().Add(@"Devart.ReviewAssistant2008/Forms/NewReviewForm.cs");
        review.GetFilePaths().Add(@"Devart.ReviewAssistant2010/Forms/NewReviewForm.Designer.cs");
        review.GetFilePaths().Add(@"Devart.ReviewAssistant2010/Forms/NewReviewForm.cs");

        var reviewer = new ReviewerSeed();
        reviewer.SetUserId(_alexOrlov);
        reviewer.SetStatus(ReviewerStatus.Pending);
        review.GetReviewers().Add(reviewer);

        var comment = new CommentSeed();
        comment.SetStatus(CommentStatus.Open);
        comment.SetText(@"Замечание 1 Плохое имя");
        comment.SetAuthorId(_alexOrlov);
        comment.SetHasDefect(false);
        comment.SetRelativePath(@"Devart.ReviewAssistant2008/Forms/NewReviewForm.cs");
        comment.SetCodeSnap(@"private ColumnHeader columnHeaderTitle;
private System.ComponentModel.IContainer components = null;
private TextBox textBoxMessage;
private NewReviewForm(bool isEditor)
{
this.components = new System.ComponentModel.Container();");
        review.GetComments().Add(comment);

        comment = new CommentSeed();
        comment.SetStatus(CommentStatus.Open);
        comment.SetText(@"Замечание 2 Плохое имя");
        comment.SetAuthorId(_alexOrlov);
        comment.SetHasDefect(true);
        comment.SetRelativePath(@"Devart.ReviewAssistant2008/Forms/NewReviewForm.Designer.cs");
        comment.SetCodeSnap(@"#region Using
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using Devart.ReviewAssistant.Common;
#endregion
namespace Devart.ReviewAssistant
{
/// <summary>
/// Форма создания ревью
/// </summary>
public partial class NewReviewForm : Form
{
/// <summary>
/// Передает управление новой форме
/// По идее должна быть одна, но сделано так
/// чтобы была возможность создавать ревью без редактора
/// </summary>
/// <param name=""isEditor"">Редктор доступен (или не доступен)</param>
private NewReviewForm(bool isEditor)
{
this.isEditor = isEditor;
InitializeComponent();
OnLoadForm();
this.textBoxMessage.Text = WorkerContext.Settings.ReviewPrefix + ""\r\n"" + WorkerContext.Settings.ReviewSuffix;
this.textBoxMessage.SelectionStart = WorkerContext.Settings.ReviewPrefix.Length;
this.textBoxMessage.SelectionLength = 0;
}
/// <summary>");
        review.GetComments().Add(comment);

        comment = new CommentSeed();
        comment.SetStatus(CommentStatus.Open);
        comment.SetText(@"Замечание 3 Плохое расположение");
        comment.SetAuthorId(_alexOrlov);
        comment.SetHasDefect(false);
        comment.SetRelativePath(@"Devart.ReviewAssistant2010/Forms/NewReviewForm.cs");
        comment.SetCodeSnap(@"private ColumnHeader columnHeaderTitle;
private System.ComponentModel.IContainer components = null;
private TextBox textBoxMessage;
private NewReviewForm(bool isEditor)
{
this.components = new System.ComponentModel.Container();");
        review.GetComments().Add(comment);

        result.Add(review);

        review = new ReviewSeed();
        review.SetTitle(@"Первый ревью, закрытый");
        review.SetDescription(ResourceDecoder.GetText(-1621931619));
        review.SetStatus(ReviewStatus.Pending);
        review.SetAuthorId(_glebKotov);
        review.SetModeratorId(_borisLebedev);
        review.GetFilePaths().Add(@"DevartCustom/Devart.ReviewAssistant/TemporaryPrograms/Patterns/NewReviewForm.Pattern.cs");
        review.GetFilePaths().Add(@"Devart.ReviewAssistant.Server/Common/AdditionalHelpers.cs");
        review.GetFilePaths().Add(ResourceDecoder.GetText(-1621931520));

        reviewer = new ReviewerSeed();
        reviewer.SetUserId(_alexOrlov);
        reviewer.SetStatus(ReviewerStatus.ReworkNeeded);
        review.GetReviewers().Add(reviewer);

        reviewer = new ReviewerSeed();
        reviewer.SetUserId(_denisVolkov);
        reviewer.SetStatus(ReviewerStatus.Pending);
        review.GetReviewers().Add(reviewer);

        comment = new CommentSeed();
        comment.SetStatus(CommentStatus.Open);
        comment.SetText(@"Замечание 1 Плохое имя");
        comment.SetAuthorId(_denisVolkov);
        comment.SetHasDefect(false);
        comment.SetRelativePath(ResourceDecoder.GetText(-1621931520));
        comment.SetCodeSnap(@"using System;
using System.Collections.Generic;
using System.Diagnostics;
using Devart.Com.Developing;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Common.Localization;

namespace Devart.ReviewAssistant
{
    /// <summary>
    /// Форма создания ревью
    /// </summary>
    partial class NewReviewForm
    {
        #region Constructors
        /// <summary>
        /// Передает управление новой форме
        /// По идее должна быть одна, но сделано так
        /// чтобы была возможность создавать ревью без редактора
        /// </summary>
        /// <param name=""isEditor"">Редктор доступен (или не доступен)</param>
        private NewReviewForm(bool isEditor)
        {");
        review.GetComments().Add(comment);

        comment = new CommentSeed();
        comment.SetStatus(CommentStatus.Open);
        comment.SetText(@"Замечание 2. Ошибка в имени сущности");
        comment.SetAuthorId(_denisVolkov);
        comment.SetAssigneeId(_borisLebedev);
        comment.SetHasDefect(true);
        comment.SetRelativePath(@"Devart.ReviewAssistant.Server/Common/AdditionalHelpers.cs");
        comment.SetCodeSnap(@"using System;
using System.Diagnostics;
using System.Globalization;
using System.ServiceProcess;
using System.Threading;
using Devart.Com.Developing;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Data;
using Devart.ReviewAssistant.Server.Common;

namespace Devart.ReviewAssistant.Server
{
    /// <summary>
    /// Вспомогательный класс
    /// </summary>
    static partial class AdditionalHelpers
    {
        /// <summary>
        /// Потокобезопасный объект для лога
        /// </summary>
        private static readonly object SyncLogObject = new object();

        #region Logging");
        review.GetComments().Add(comment);

        comment = new CommentSeed();
        comment.SetStatus(CommentStatus.Open);
        comment.SetText(@"Замечание 3. Не верный модификатор видимости");
        comment.SetAuthorId(_alexOrlov);
        comment.SetHasDefect(true);
        comment.SetRelativePath(@"Devart.ReviewAssistant.Server/Common/AdditionalHelpers.cs");
        comment.SetCodeSnap(@"using System;
using System.Collections.Generic;
using System.Diagnostics;
using Devart.Com.Developing;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Common.Localization;

namespace Devart.ReviewAssistant
{
    /// <summary>
    /// Форма создания ревью
    /// </summary>
    partial class NewReviewForm
    {
        #region Constructors
        /// <summary>
        /// Передает управление новой форме
        /// По идее должна быть одна, но сделано так
        /// чтобы была возможность создавать ревью без редактора
        /// </summary>
        /// <param name=""isEditor"">Редктор доступен (или не доступен)</param>
        private NewReviewForm(bool isEditor)
        {");
        review.GetComments().Add(comment);

        result.Add(review);

        review = new ReviewSeed();
        review.SetTitle(@"Второй ревью, анулированный");
        review.SetDescription(ResourceDecoder.GetText(-1621928940));
        review.SetStatus(ReviewStatus.Closed);
        review.SetAuthorId(_denisVolkov);
        review.SetModeratorId(_denisVolkov);
        review.GetFilePaths().Add(@"Devart.ReviewAssistant2008/Common/ReviewAssistantTemplateService.cs");
        review.GetFilePaths().Add(@"Devart.ReviewAssistant2008/Common/ReviewAssistantTemplateService.designer.cs");
        review.GetFilePaths().Add(@"Devart.ReviewAssistant2010/Common/ReviewAssistantTemplateService.cs");

        reviewer = new ReviewerSeed();
        reviewer.SetUserId(_alexOrlov);
        reviewer.SetStatus(ReviewerStatus.Accepted);
        review.GetReviewers().Add(reviewer);

        reviewer = new ReviewerSeed();
        reviewer.SetUserId(_borisLebedev);
        reviewer.SetStatus(ReviewerStatus.Accepted);
        review.GetReviewers().Add(reviewer);

        comment = new CommentSeed();
        comment.SetStatus(CommentStatus.Closed);
        comment.SetText(@"Замечание 1 Плохое имя");
        comment.SetAuthorId(_alexOrlov);
        comment.SetHasDefect(false);
        comment.SetRelativePath(@"Devart.ReviewAssistant2008/Common/ReviewAssistantTemplateService.cs");
        comment.SetCodeSnap(@"namespace Devart.ReviewAssistant.Common
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Drawing;
	using System.Net;
	using System.Net.Mail;
	using System.Text;

	public partial class ReviewAssistantTemplateService : Component
	{
		#region Private Methods

		/// <summary>
		/// Отправка почты
		/// </summary>
        /// <remarks>
        /// Передача параметров через параметры доступных методов
        /// </remarks>
        /// <param name=""mail"">Сообщение</param>
		private void SendMailMessage(MailMessage mail, string userName)
		{
			ObjectReferenceEventArgs serverObjectArgs = OnGetObject(new ObjectReferenceEventArgs(this));
			var casType = serverObjectArgs.ObjectReference.Type;
			if (casType == ConnectionType.Shared)
			{
				ADSmtpMail.SmtpMail.SmtpServer = Settings.MailSetup.ServerSmtpAdress;
             
                Лишняя строка   
                
				if (Settings.MailSetup.ServerSmtpPort == 25)
				{
					ADSmtpMail.SmtpMail.SmtpServerPort = 0;
				}
				else
				{
					ADSmtpMail.SmtpMail.SmtpServerPort = Settings.MailSetup.ServerSmtpPort;
				}

				if (!string.IsNullOrEmpty(Settings.MailSetup.Email))
				{
					ADSmtpMail.SmtpMail.From = Settings.MailSetup.Email;
				}

				ADSmtpMail.SmtpMail.Send(mail);

                Лишняя строка   
                
				return;
			}

			SmtpClient smtpClient = new SmtpClient();
			smtpClient.Host = Settings.MailSetup.ServerSmtpAdress;

			smtpClient.Port = Settings.MailSetup.ServerSmtpPort;
			if (!string.IsNullOrEmpty(Settings.MailSetup.Email))
			{
				mail.From = new MailAddress(Settings.MailSetup.Email);
			}

			if (Settings.MailSetup.ShouldAuthorize)
			{
				if (Settings.MailSetup.UseWindowsConnection)
				{
					ObjectReference serverObjectReference = serverObjectArgs.ObjectReference;
					NetworkCredential credential = new NetworkCredential();
					if (!string.IsNullOrEmpty(serverObjectReference.User))
					{
						if (!string.IsNullOrEmpty(serverObjectReference.DomainName))
						{
							credential.UserName = serverObjectReference.User;
							credential.Domain = serverObjectReference.DomainName;
						}
						else
						{
							string[] userLogin = serverObjectReference.User.Split(new char[] { '\\' });
							if (userLogin.Length == 2 && !string.IsNullOrEmpty(userLogin[0]) && !string.IsNullOrEmpty(userLogin[1]))
							{
								credential.Domain = userLogin[0];
								credential.UserName = userLogin[1];
							}
						}

						credential.Password = Devart.ReviewAssistant.Common.Encryptor.DecodePassword(serverObjectReference.Password);
					}
					else
					{
						credential.UserName = serverObjectReference.DomainUserName;
						credential.Domain = serverObjectReference.DomainName;
						credential.Password = Devart.ReviewAssistant.Common.Encryptor.DecodePassword(serverObjectReference.DomainPassword);
					}

					smtpClient.UseDefaultCredentials = false;
					smtpClient.Credentials = credential;
				}

				else
				{
					smtpClient.Credentials = new NetworkCredential(Settings.MailSetup.Login, Settings.MailSetup.Password);
				}
			}

			smtpClient.EnableSsl = Settings.MailSetup.ServerSmtpSSL;
			smtpClient.Send(mail);
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Отправка почты
		/// </summary>
		/// <param name=""sender"">Отправитель</param>
		/// <param name=""recipientsTo"">Адресаты</param>
		/// <param name=""recipientsCc"">Адресаты из копии</param>
		/// <param name=""subject"">Тема</param>
		/// <param name=""body"">Текст сообщения</param>
		/// <remarks>
		/// Ошибка:
		/// Нарушение правила в .Net:
		/// использование кэш-памяти разделяющими стейт методами
		/// </remarks>
		public void SendMail(Action<MailMessage> sender, IEnumerable<string> recipientsTo, IEnumerable<string> recipientsCc, string subject, string body)
		{
			foreach (var to in recipientsTo)
			{
				if (ADSmtpMail.SmtpMail.SmtpServer == null)
				{
					ADSmtpMail.SmtpMail.SmtpServer = Settings.MailSetup.ServerSmtpAdress;
				}

				if (ADSmtpMail.SmtpMail.From == null)
				{
					ADSmtpMail.SmtpMail.From = Settings.MailSetup.Email;
				}

                ADSmtpMail.SmtpMail.To = to;
                foreach (var copy in recipientsCc)
                {
                    ADSmtpMail.SmtpMail.Cc = copy;
                }

                ADSmtpMail.SmtpMail.Subject = subject;
                ADSmtpMail.SmtpMail.Body = body;

                ADSmtpMail.SmtpMail.Send();
            }
        }

        /// <summary>
        /// Проверка правильности ввода данных для отправки почты
        /// </summary>
        /// <returns>
        /// Результат проверки
        /// </returns>
        public string ServerSetupCheckAccess()
        {
            if (!this.Settings.EnableMail)
            {
                return Strings.Load(ErrorResources.MailSettingsAreNotEnabled);
            }

            if (this.Settings.MailSetup.ServerSmtpAdress == string.Empty)
            {
                return Strings.Load(ErrorResources.MailSettingsDoesNotHaveServer);
            }

			try
			{
				using (var smtpClient = new SmtpClient())
				{
					smtpClient.Host = this.Settings.MailSetup.ServerSmtpAdress;
					smtpClient.Port = this.Settings.MailSetup.ServerSmtpPort;
					smtpClient.EnableSsl = this.Settings.MailSetup.ServerSmtpSSL;
					if (this.Settings.MailSetup.ShouldAuthorize)
					{
						smtpClient.Credentials = new NetworkCredential(this.Settings.MailSetup.Login, this.Settings.MailSetup.Password);
					}

					smtpClient.Send(CreateMailMessage());
				}
			}
			catch (Exception exception)
			{
				return string.Format(Strings.Load(ErrorResources.ErrorMailSendingServer), exception.Message);
            }

            return string.Empty;

            #region Region For Deletion
            #endregion
        }
        #endregion
    }
}
");
        comment.SetReplyAuthorId(_denisVolkov);
        comment.SetReplyText(ResourceDecoder.GetText(-1621928567));
        review.GetComments().Add(comment);

        comment = new CommentSeed();
        comment.SetStatus(CommentStatus.Open);
        comment.SetText(@"Замечание 2. Избыточный код");
        comment.SetAuthorId(_alexOrlov);
        comment.SetHasDefect(false);
        comment.SetRelativePath(@"Devart.ReviewAssistant2008/Common/ReviewAssistantTemplateService.cs");
        comment.SetCodeSnap(ResourceDecoder.GetText(-1621928395));
        comment.SetReplyAuthorId(_denisVolkov);
        comment.SetReplyText(ResourceDecoder.GetText(-1621928222));
        review.GetComments().Add(comment);

        comment = new CommentSeed();
        comment.SetStatus(CommentStatus.Open);
        comment.SetText(@"Замечание 3. Не верный модификатор видимости");
        comment.SetAuthorId(_borisLebedev);
        comment.SetHasDefect(false);
        comment.SetRelativePath(@"Devart.ReviewAssistant2010/Common/ReviewAssistantTemplateService.cs");
        comment.SetCodeSnap(ResourceDecoder.GetText(-1621928154));
        comment.SetReplyAuthorId(_denisVolkov);
        comment.SetReplyText(ResourceDecoder.GetText(-1621928174));
        review.GetComments().Add(comment);

        result.Add(review);
        return result;
    }

    private IEnumerable<CommentSeed> GenGeneralComments()
    {
        var result = new List<CommentSeed>();

        var comment = new CommentSeed();
        comment.SetStatus(CommentStatus.Open);
        comment.SetText(@"Замечание 1 Слишком скудная документация");
        comment.SetAuthorId(_alexOrlov);
        comment.SetAssigneeId(_borisLebedev);
        comment.SetHasDefect(false);
        comment.SetRelativePath(ResourceDecoder.GetText(-1621930423));
        comment.SetCodeSnap(ResourceDecoder.GetText(-1621930457));
        comment.SetReplyAuthorId(_borisLebedev);
        comment.SetReplyText(ResourceDecoder.GetText(-1621930493));
        result.Add(comment);

        comment = new CommentSeed();
        comment.SetStatus(CommentStatus.Open);
        comment.SetText(@"Замечание 2 Не верно указана информация об авторе");
        comment.SetAuthorId(_glebKotov);
        comment.SetAssigneeId(_borisLebedev);
        comment.SetHasDefect(true);
        comment.SetRelativePath(ResourceDecoder.GetText(-1621930310));
        comment.SetCodeSnap(ResourceDecoder.GetText(-1621930361));
        comment.SetReplyAuthorId(_borisLebedev);
        comment.SetReplyText(ResourceDecoder.GetText(-1621930493));
        result.Add(comment);

        return result;
    }

    private void AddComments(Review review, Repository repository, IEnumerable<CommentSeed> comments)
    {
        foreach (var commentData in comments)
        {
            var comment = new Comment()
            {
                Id = Guid.NewGuid(),
                RowInfo = GetNextRowInfo(),
                Status = commentData.GetStatus(),
                Text = commentData.GetText(),
                ProjectId = _projectId,
                AuthorId = commentData.GetAuthorId(),
                AssigneeId = commentData.GetAssigneeId(),
                HasDefect = commentData.GetHasDefect(),
                Review = review,
                NumericId = ReviewHelpers.NextCounterValue(),
            };
            comment.Positions = new List<CommentPosition>();
            if (!string.IsNullOrEmpty(commentData.GetRelativePath()))
            {
                comment.RepositoryId = repository.Id;
                var position = new CommentPosition()
                {
                    CommentId = comment.Id,
                    RowInfo = GetNextRowInfo(),
                    Revision = string.Empty,
                    RelativePath = commentData.GetRelativePath(),
                    CodeSnapEx = commentData.GetCodeSnap()
                };
                comment.Positions.Add(position);
            }
            _context.Comments.Add(comment);

            if (!string.IsNullOrEmpty(commentData.GetReplyText()))
            {
                var reply = new Reply()
                            {
                                Id = Guid.NewGuid(),
                                RowInfo = GetNextRowInfo(),
                                Text = commentData.GetReplyText(),
                                AuthorId = commentData.GetReplyAuthorId(),
                                CommentId = comment.Id
                            };
                _context.Replies.Add(reply);
            }
        }
    }

    private void AddReviews(Repository repository, IEnumerable<ReviewSeed> reviews)
    {
        foreach (var reviewData in reviews)
        {
            var review = new Review()
                         {
                             Id = Guid.NewGuid(),
                             RowInfo = GetNextRowInfo(),
                             NumericId = ReviewHelpers.NextCounterValue(),
                             Title = reviewData.GetTitle(),
                             Status = reviewData.GetStatus(),
                             AuthorId = reviewData.GetAuthorId(),
                             ModeratorId = GuidHelper.FixedAdminId,
                             ProjectId = _projectId
                         };
            review.Assignees = new List<ReviewAssignee>();
            review.Reviewers = new List<Reviewer>();
            review.Repositories = new List<ReviewRepository>();
            {
                var assignee = new ReviewAssignee()
                {
                    Id = Guid.NewGuid(),
                    Review = review,
                    UserId = reviewData.GetModeratorId()
                };
                review.Assignees.Add(assignee);

                foreach (var reviewer in reviewData.GetReviewers())
                {
                    var item = new Reviewer()
                                   {
                                       Id = Guid.NewGuid(),
                                       Review = review,
                                       UserId = reviewer.GetUserId(),
                                       Status = reviewer.GetStatus()
                                   };
                    review.Reviewers.Add(item);
                }


                var reviewRepository = new ReviewRepository()
                                       {
                                           Id = Guid.NewGuid(),
                                           RowInfo = GetRowInfo(),
                                           Repository = repository,
                                           Review = review
                                       };
                review.Repositories.Add(reviewRepository);
                var reviewEdition = new ReviewEdition()
                                    {
                                        Id = Guid.NewGuid(),
                                        RowInfo = GetRowInfo(),
                                        ReviewRepository = reviewRepository,
                                        EditionNo = 1,
                                        FileItems = new List<FileItem>()
                                    };
                reviewRepository.Editions = new List<ReviewEdition>();
                reviewRepository.Editions.Add(reviewEdition);
                foreach (var file in reviewData.GetFilePaths())
                {
                    var item = new FileItem()
                    {
                        Id = Guid.NewGuid(),
                        RowInfo = GetRowInfo(),
                        Edition = reviewEdition,
                        RelativePath = file.ToString(),
                        Operation = FileItemOperation.Modified
                    };
                    reviewEdition.FileItems.Add(item);
                }

                var commentList = new List<CommentSeed>(reviewData.GetComments());
                if (!string.IsNullOrEmpty(reviewData.GetDescription()))
                {
                    var comment = new CommentSeed();
                    comment.SetStatus(CommentStatus.Closed);
                    comment.SetText(reviewData.GetDescription());
                    comment.SetAuthorId(reviewData.GetAuthorId());
                    commentList.Add(comment);
                }
                AddComments(review, repository, commentList);
            }
        }
    }

    private HashSet<Guid> GetExistingAuthorIds()
    {
        var result = new HashSet<Guid>();

        System.Collections.Generic.HashSet<string> existingNames = new System.Collections.Generic.HashSet<string>();
        System.Collections.Generic.HashSet<string> existingFullNames = new System.Collections.Generic.HashSet<string>();
        var usersById = new Dictionary<Guid, User>();
        foreach (var user in _context.Users)
        {
            usersById[user.Id] = user;
            if (!user.IsDeleted && !_authors.ContainsKey(user.Id))
            {
                existingNames.Add((user.Name ?? string.Empty).ToLowerInvariant());
                existingFullNames.Add((user.FullName ?? string.Empty).ToLowerInvariant());
            }
        }

        foreach (var authorTuple in _authors.Keys)
        {
            User user;
            if (usersById.TryGetValue(authorTuple, out user))
            {
                result.Add(authorTuple);
                if (user.IsDeleted)
                {
                    if (!existingNames.Contains((user.Name ?? string.Empty).ToLowerInvariant()))
                    {
                        if (!existingFullNames.Contains((user.FullName ?? string.Empty).ToLowerInvariant()))
                        {
                            user.IsDeleted = false;
                        }
                    }
                }
            }
        }

        return result;
    }

    private void AddAuthors(HashSet<Guid> existingUserIds)
    {
        const string pass = @"";
        var passwordHash = Devart.Common.PasswordEncodeHelper.EncodePassword(pass);
        foreach (var authorPair in _authors)
        {
            var id = authorPair.Key;
            var login = authorPair.Value.Item1;
            var fullName = authorPair.Value.Item2;

            if (!existingUserIds.Contains(id))
            {
                _context.Users.Add(new User()
                {
                    Id = id,
                    Name = login,
                    Password = passwordHash,
                    FullName = fullName,
                    RowInfo = GetNextRowInfo()
                });
            }
        }
    }

    private sealed class CommentSeed
    {
        private CommentStatus _status;
        private string _text;
        private Guid _authorId;
        private Guid? _assigneeId;
        private bool _hasDefect;
        private string _relativePath;
        private string _codeSnap;
        private Guid _replyAuthorId;
        private string _replyText;

        public CommentStatus GetStatus()
        {
            return _status;
        }

        public void SetStatus(CommentStatus status)
        {
            _status = status;
        }

        public string GetText()
        {
            return _text;
        }

        public void SetText(string text)
        {
            _text = text;
        }

        public Guid GetAuthorId()
        {
            return _authorId;
        }

        public void SetAuthorId(Guid authorId)
        {
            _authorId = authorId;
        }

        public Guid? GetAssigneeId()
        {
            return _assigneeId;
        }

        public void SetAssigneeId(Guid? assigneeId)
        {
            _assigneeId = assigneeId;
        }

        public bool GetHasDefect()
        {
            return _hasDefect;
        }

        public void SetHasDefect(bool hasDefect)
        {
            _hasDefect = hasDefect;
        }

        public string GetRelativePath()
        {
            return _relativePath;
        }

        public void SetRelativePath(string relativePath)
        {
            _relativePath = relativePath;
        }

        public string GetCodeSnap()
        {
            return _codeSnap;
        }

        public void SetCodeSnap(string codeSnap)
        {
            _codeSnap = codeSnap;
        }

        public Guid GetReplyAuthorId()
        {
            return _replyAuthorId;
        }

        public void SetReplyAuthorId(Guid replyAuthorId)
        {
            _replyAuthorId = replyAuthorId;
        }

        public string GetReplyText()
        {
            return _replyText;
        }

        public void SetReplyText(string replyText)
        {
            _replyText = replyText;
        }
    }

    private sealed class ReviewerSeed
    {
        private Guid _userId;
        private ReviewerStatus _status;

        public Guid GetUserId()
        {
            return _userId;
        }

        public void SetUserId(Guid userId)
        {
            _userId = userId;
        }

        public ReviewerStatus GetStatus()
        {
            return _status;
        }

        public void SetStatus(ReviewerStatus status)
        {
            _status = status;
        }
    }

    private sealed class ReviewSeed
    {
        private List<string> _filePaths;
        private List<ReviewerSeed> _reviewers;
        private List<CommentSeed> _comments;
        private string _title;
        private string _description;
        private Guid _authorId;
        private Guid _moderatorId;
        private ReviewStatus _status;

        public ReviewSeed()
        {
            SetFilePaths(new List<string>());
            SetReviewers(new List<ReviewerSeed>());
            SetComments(new List<CommentSeed>());
        }

        public List<string> GetFilePaths()
        {
            return _filePaths;
        }

        private void SetFilePaths(List<string> filePaths)
        {
            _filePaths = filePaths;
        }

        public List<ReviewerSeed> GetReviewers()
        {
            return _reviewers;
        }

        private void SetReviewers(List<ReviewerSeed> reviewers)
        {
            _reviewers = reviewers;
        }

        public List<CommentSeed> GetComments()
        {
            return _comments;
        }

        private void SetComments(List<CommentSeed> comments)
        {
            _comments = comments;
        }

        public string GetTitle()
        {
            return _title;
        }

        public void SetTitle(string title)
        {
            _title = title;
        }

        public string GetDescription()
        {
            return _description;
        }

        public void SetDescription(string description)
        {
            _description = description;
        }

        public Guid GetAuthorId()
        {
            return _authorId;
        }

        public void SetAuthorId(Guid authorId)
        {
            _authorId = authorId;
        }

        public Guid GetModeratorId()
        {
            return _moderatorId;
        }

        public void SetModeratorId(Guid moderatorId)
        {
            _moderatorId = moderatorId;
        }

        public ReviewStatus GetStatus()
        {
            return _status;
        }

        public void SetStatus(ReviewStatus status)
        {
            _status = status;
        }
    }
}
