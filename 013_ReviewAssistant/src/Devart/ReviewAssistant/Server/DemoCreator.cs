/*
 * Seeds a review database with a fixed demo project: a set of demo users, project memberships,
 * three reviews with files and reviewers, and comments with replies. CreateSample builds an
 * instance whose constructor fixes a base timestamp and the admin user's version, and then calls
 * Create. Every entity gets its RowInfo from one shared clock: Next moves that clock forward,
 * while GetNotModified copies its current value. The order of creation therefore fixes each row's
 * timestamps. HandleDemoUsers finds demo users that already exist and may restore them, and
 * CreateDemoUsers adds the rest. Remove deletes a project's whole object graph, children before
 * parents.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;

using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Data;

namespace Devart.ReviewAssistant.Server
{
	internal sealed partial class DemoCreator
	{
		/// <summary>
		/// Context that every entity is added to; it is passed in by CreateSample and not owned by
		/// this class.
		/// </summary>
		private readonly ReviewAssistantContext _context;
		/// <summary>
		/// Running timestamp for all created rows; only Next replaces it, so it never moves
		/// backwards.
		/// </summary>
		private RowInfo _rowInfo;

		/// <summary>
		/// Step added to both Created and Modified on each Next call. For example, two calls move
		/// the base time forward by 26 minutes 34 seconds.
		/// </summary>
		private readonly TimeSpan _timeDelta = new TimeSpan(0, 13, 17);

		/// <summary>
		/// Fixed project ID, so the demo project has the same key in every database this seeds.
		/// </summary>
		private static readonly Guid ProjectId = new Guid("03CA4205-4018-42D2-98EC-6C0D62B0B92E");

		private static readonly Guid JohnId = new Guid("59F09A43-845D-460A-B90C-EA3A7B694018");
		private static readonly Guid GeorgeId = new Guid("82243E08-D961-473C-B22A-A78408F94470");
		private static readonly Guid PaulId = new Guid("7A125FDD-055B-43D2-8AB9-FDA7B13E82EE");
		private static readonly Guid RingoId = new Guid("874491E2-D07D-49AC-B1F2-259BD294BA77");
		private static readonly Guid NoDeleteId = new Guid("D05BCE68-2C03-4172-800E-C3FAF0F133C9");

		/// <summary>
		/// Maps each fixed demo user ID to its login name (Item1) and full name (Item2);
		/// HandleDemoUsers and CreateDemoUsers both go through this table.
		/// </summary>
		private static readonly Dictionary<Guid, Tuple<string, string>> _demoUsers = new Dictionary<Guid, Tuple<string, string>>
		{
			{ JohnId, Tuple.Create("john.lennon", "John Lennon") },
			{ GeorgeId, Tuple.Create("george.harrison", "George Harrison") },
			{ PaulId, Tuple.Create("paul.mccartney", "Paul McCartney") },
			{ RingoId, Tuple.Create("ringo.starr", "Ringo Starr") },
			{ NoDeleteId, Tuple.Create("user", "Will Be Deleted") }
		};

		/// <summary>
		/// Exposes the fixed demo project ID to other server code.
		/// </summary>
		internal static Guid BeatlesProjectId { get { return ProjectId; } }

		/// <summary>
		/// Single entry point: builds an instance on the given context and runs the whole creation.
		/// </summary>
		public static void CreateSample(ReviewAssistantContext context)
		{
			var dc = new DemoCreator(context);
			dc.Create();
		}

		/// <summary>
		/// Looks up the admin user once; every RowInfo later carries that user's version.
		/// </summary>
		private DemoCreator(ReviewAssistantContext context)
		{
			_context = context;
			var adminUser = ServiceUtils.GetAdminUser(context, DateTimeHelper.Now);
			// Kind is Unspecified, so no time-zone conversion is tied to this fixed base time.
			var dt = new DateTime(2012, 06, 12, 11, 25, 0, DateTimeKind.Unspecified);
			_rowInfo = new RowInfo(dt, dt, adminUser.GetVersion());
		}

		/// <summary>
		/// Returns a copy of the current clock without advancing it, so child rows share their
		/// parent's timestamps.
		/// </summary>
		private RowInfo GetNotModified()
		{
			var result = new RowInfo(_rowInfo.Created, _rowInfo.Modified, _rowInfo.Version);
			return result;
		}

		/// <summary>
		/// Advances Created and Modified together by _timeDelta and stores the result, so every
		/// call changes later timestamps too.
		/// </summary>
		private RowInfo Next()
		{
			_rowInfo = new RowInfo(_rowInfo.Created.Add(_timeDelta), _rowInfo.Modified.Add(_timeDelta), _rowInfo.Version);
			return _rowInfo;
		}

		/// <summary>
		/// Deletes the given project and everything under it in one SaveChanges. Rows are removed
		/// leaves first (positions and replies, then comments; file items, editions and review
		/// repositories, then reviews) so that no parent is removed while a child still refers to
		/// it.
		/// </summary>
		private void Remove(ReviewAssistantContext context, Project project)
		{
			// Include loads positions and replies with each comment, so the nested loops below
			// work on loaded collections.
			var comments = context.Comments.Include(c => c.Positions).Include(c => c.Replies).Where(c => c.ProjectId == project.Id);
			// ToArray takes a snapshot, because removing entities while enumerating the live query
			// or collection would change it mid-loop.
			foreach (var comment in comments.ToArray())
			{
				foreach (var pos in comment.Positions.ToArray())
				{
					context.CommentPositions.Remove(pos);
				}
				foreach (var reply in comment.Replies.ToArray())
				{
					context.Replies.Remove(reply);
				}
				context.Comments.Remove(comment);
			}

			// Loads the full review graph in one query: repositories, their editions, each
			// edition's file items, and the reviewers.
			var reviews = context.Reviews.Include(r => r.Repositories.Select(rep => rep.Editions.Select(ed => ed.FileItems))).Include(r => r.Reviewers).Where(r => r.ProjectId == project.Id);
			foreach (var review in reviews.ToArray())
			{
				foreach (var repository in review.Repositories.ToArray())
				{
					foreach (var edition in repository.Editions.ToArray())
					{
						foreach (var file in edition.FileItems.ToArray())
						{
							context.FileItems.Remove(file);
						}
						context.ReviewEditions.Remove(edition);
					}
					context.ReviewRepositories.Remove(repository);
				}
				foreach (var reviewer in review.Reviewers.ToArray())
				{
					context.Reviewers.Remove(reviewer);
				}
				context.Reviews.Remove(review);
			}
			// Project repositories and memberships are removed only after every review that refers
			// to them.
			foreach (var repository in project.Repositories.ToArray())
			{
				context.Repositories.Remove(repository);
			}
			foreach (var projectUser in project.ProjectMembers.ToArray())
			{
				context.ProjectUsers.Remove(projectUser);
			}
			context.Projects.Remove(project);

			context.SaveChanges();
		}

		/// <summary>
		/// Builds the project, its single repository and its memberships, then its reviews, then
		/// project-level comments. All of this is saved at once.
		/// </summary>
		private Project CreateDemoProject()
		{
			var project = new Project { Id = ProjectId, Name = "Beatles Don't Have Vacation Project", RowInfo = Next() };
			_context.Projects.Add(project);
			// The repository uses GetNotModified, so it shares the project's timestamps. Its
			// working directory is a Projects subfolder of the config folder under the common
			// documents folder.
			var repository = new Repository { Id = Guid.NewGuid(), RowInfo = GetNotModified(), DefaultWorkingDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), string.Format(@"{0}\Projects", ProductPaths.ConfigFolderName)), Project = project, Description = "Beatles Don't Have Vacation Project" };
			_context.Repositories.Add(repository);
			// Role list: the admin and PaulId are owners, three demo users are members, and
			// NoDeleteId is a viewer.
			var demoUsersData = new List<Tuple<Guid, ProjectRole>>();
			demoUsersData.Add(Tuple.Create(GuidHelper.FixedAdminId, ProjectRole.Owner));
			demoUsersData.Add(Tuple.Create(PaulId, ProjectRole.Owner));
			demoUsersData.Add(Tuple.Create(JohnId, ProjectRole.Member));
			demoUsersData.Add(Tuple.Create(GeorgeId, ProjectRole.Member));
			demoUsersData.Add(Tuple.Create(RingoId, ProjectRole.Member));
			demoUsersData.Add(Tuple.Create(NoDeleteId, ProjectRole.Viewer));
			foreach (var userData in demoUsersData)
			{
				// Each membership calls Next, so the six rows get timestamps 13:17 apart.
				_context.ProjectUsers.Add(new ProjectUser { Id = Guid.NewGuid(), UserId = userData.Item1, Role = userData.Item2, ProjectId = ProjectId, RowInfo = Next() });
			}

			// Reviews go first, so their comments take earlier timestamps than the project-level
			// comments created next.
			CreateReviews(repository, FillReviewsData());
			// A null review makes these comments belong to the project only.
			CreateReviewComments(null, repository, FillReviewCommentsData());

			_context.SaveChanges();
			return project;
		}

		/// <summary>
		/// Plain seed record for one comment. An empty FilePath means no file link and no position,
		/// and an empty ReplyText means no reply.
		/// </summary>
		private sealed class DemoCommentData
		{
			public CommentStatus CommentStatus;
			public string CommentText;
			public Guid CommentAuthor;
			public Guid? CommentAssignee;
			public CommentType CommentType;
			public string FilePath;
			public string CommentSnapShort;
			public Guid ReplyAuthor;
			public string ReplyText;
		}

		/// <summary>
		/// Seed record for one reviewer of a review.
		/// </summary>
		private sealed class DemoReviewerData
		{
			public Guid ReviewerId;
			public ReviewerStatus Status;
		}

		/// <summary>
		/// Seed record for one review. The constructor creates the lists, so callers only add to
		/// them.
		/// </summary>
		private sealed class DemoReviewData
		{
			public DemoReviewData()
			{
				Files = new List<string>();
				Reviewers = new List<DemoReviewerData>();
				CommentsData = new List<DemoCommentData>();
			}

			public List<string> Files { get; private set; }
			public List<DemoReviewerData> Reviewers { get; private set; }
			public List<DemoCommentData> CommentsData { get; private set; }
			public string Title { get; set; }
			public string ReviewCommentText { get; set; }
			public Guid ReviewAuthor { get; set; }
			public Guid ReviewAssignee { get; set; }
			public ReviewStatus ReviewStatus { get; set; }
		}

		/// <summary>
		/// Turns each seed record into a Comment, with an optional position and reply. Next is
		/// called for the comment, then the position, then the reply, so their timestamps follow
		/// that order.
		/// </summary>
		private void CreateReviewComments(Review review, Repository repository, IEnumerable<DemoCommentData> commentsData)
		{
			foreach (var cd in commentsData)
			{
				var comment = new Comment
				{
					Id = Guid.NewGuid(),
					RowInfo = Next(),
					Status = cd.CommentStatus,
					Text = cd.CommentText,
					ProjectId = ProjectId,
					AuthorId = cd.CommentAuthor,
					AssigneeId = cd.CommentAssignee,
					Type = cd.CommentType,
					Review = review,
					NumericId = ServiceUtils.GenerateRevision()
				};
				// Positions always starts as an empty list, even when the comment has no file.
				comment.Positions = new List<CommentPosition>();
				// Only a comment with a file path is tied to the repository and gets a code
				// snapshot position; otherwise RepositoryId and RelativePath stay unset.
				if (!string.IsNullOrEmpty(cd.FilePath))
				{
					comment.RepositoryId = repository.Id;
					comment.RelativePath = cd.FilePath;
					var position = new CommentPosition
					{
						CommentId = comment.Id,
						RowInfo = Next(),
						Revision = string.Empty,
						CodeSnapEx = cd.CommentSnapShort
					};
					comment.Positions.Add(position);
				}
				_context.Comments.Add(comment);

				if (!string.IsNullOrEmpty(cd.ReplyText))
				{
					var reply = new Reply
					{
						Id = Guid.NewGuid(),
						RowInfo = Next(),
						Text = cd.ReplyText,
						AuthorId = cd.ReplyAuthor,
						CommentId = comment.Id
					};
					_context.Replies.Add(reply);
				}
			}
		}

		/// <summary>
		/// For each seed review builds one assignee, its reviewers, one ReviewRepository with a
		/// single edition of modified file items, and its comments.
		/// </summary>
		private void CreateReviews(Repository repository, IEnumerable<DemoReviewData> reviewsData)
		{
			foreach (var rData in reviewsData)
			{
				// The admin is the moderator of every seeded review, whoever its author is.
				var review = new Review
				{
					Id = Guid.NewGuid(),
					RowInfo = Next(),
					NumericId = ServiceUtils.GenerateRevision(),
					Title = rData.Title,
					Status = rData.ReviewStatus,
					AuthorId = rData.ReviewAuthor,
					ModeratorId = GuidHelper.FixedAdminId,
					ProjectId = ProjectId,
				};
				review.Assignees = new List<ReviewAssignee>();
				review.Reviewers = new List<Reviewer>();
				review.Repositories = new List<ReviewRepository>();
				review.Assignees.Add(new ReviewAssignee { Id = Guid.NewGuid(), Review = review, UserId = rData.ReviewAssignee });
				foreach (var reviewerData in rData.Reviewers)
				{
					review.Reviewers.Add(new Reviewer { Id = Guid.NewGuid(), Review = review, UserId = reviewerData.ReviewerId, Status = reviewerData.Status });
				}
				var reviewRepository = new ReviewRepository { Id = Guid.NewGuid(), RowInfo = GetNotModified(), Repository = repository, Review = review };
				review.Repositories.Add(reviewRepository);
				// Only one edition is created, numbered 1. Edition and file item rows reuse the
				// current clock rather than advancing it.
				var edition = new ReviewEdition { Id = Guid.NewGuid(), RowInfo = GetNotModified(), ReviewRepository = reviewRepository, EditionNo = 1 };
				edition.FileItems = new List<FileItem>();
				reviewRepository.Editions = new List<ReviewEdition>();
				reviewRepository.Editions.Add(edition);
				foreach (var file in rData.Files)
				{
					edition.FileItems.Add(new FileItem { Id = Guid.NewGuid(), RowInfo = GetNotModified(), Edition = edition, RelativePath = file, Operation = FileItemOperation.Modified });
				}
				// Copies the seed list so that the extra review-wide comment below does not change
				// rData.CommentsData.
				var comments = new List<DemoCommentData>(rData.CommentsData);
				if (!string.IsNullOrEmpty(rData.ReviewCommentText))
				{
					// The review-wide comment is closed, has no file path (so no position) and
					// leaves CommentType at its default.
					comments.Add(new DemoCommentData { CommentStatus = CommentStatus.Closed, CommentText = rData.ReviewCommentText, CommentAuthor = rData.ReviewAuthor });
				}
				CreateReviewComments(review, repository, comments);
			}
		}

		/// <summary>
		/// Seed data for two open project-level comments on the same file, each with one reply.
		/// </summary>
		private IEnumerable<DemoCommentData> FillReviewCommentsData()
		{
			var comments = new List<DemoCommentData>();
			comments.Add(new DemoCommentData
			{
				CommentStatus = CommentStatus.Open,
				CommentText = "Project-related comment by John",
				CommentAuthor = JohnId,
				CommentAssignee = GeorgeId,
				CommentType = CommentType.Question,
				FilePath = "Project/File1.cs",
				CommentSnapShort = "Total comment's snapshot.",
				ReplyAuthor = GeorgeId,
				ReplyText = "Reply to the project-related comment."
			});
			comments.Add(new DemoCommentData
			{
				CommentStatus = CommentStatus.Open,
				CommentText = "Project-related comment by Paul",
				CommentAuthor = PaulId,
				CommentAssignee = GeorgeId,
				CommentType = CommentType.Question,
				FilePath = "Project/File1.cs",
				CommentSnapShort = "Another one snapshot.",
				ReplyAuthor = GeorgeId,
				ReplyText = "Reply to the project-related comment."
			});
			return comments;
		}

		/// <summary>
		/// Seed data for three reviews. The first has four files, one reviewer and three comments.
		/// The second has three files and two reviewers. The third is accepted, and all three of
		/// its comments carry replies.
		/// </summary>
		private IEnumerable<DemoReviewData> FillReviewsData()
		{
			var reviews = new List<DemoReviewData>();
			var review = new DemoReviewData
			{
				Title = "Code review for the New Future project",
				ReviewCommentText = "Informational comment for the review",
				ReviewAuthor = GeorgeId,
				ReviewAssignee = GeorgeId,
				ReviewStatus = ReviewStatus.Pending
			};
			review.Files.Add("Project/ProjectFile1.cs");
			review.Files.Add("Project/ProjectFile.pas");
			review.Files.Add("Project/PythonFile.py");
			// The fourth file appears only in the first review; comments that point to it attach
			// only there.
			review.Files.Add("Resources/sharian.pucztaka.txt");
			review.Reviewers.Add(new DemoReviewerData { ReviewerId = JohnId, Status = ReviewerStatus.Pending });
			review.CommentsData.Add(new DemoCommentData
			{
				CommentStatus = CommentStatus.Open,
				CommentText = "Review-related comment by John",
				CommentAuthor = JohnId,
				CommentType = CommentType.Question,
				FilePath = "Project/ProjectFile.pas",
				CommentSnapShort = "I'm John. I've written comment about Review."
			});
			review.CommentsData.Add(new DemoCommentData
			{
				CommentStatus = CommentStatus.Open,
				CommentText = "Another review-related comment by John",
				CommentAuthor = JohnId,
				CommentType = CommentType.Defect,
				FilePath = "Project/ProjectFile1.cs",
				CommentSnapShort = "More commentaries about Review."
			});
			review.CommentsData.Add(new DemoCommentData
			{
				CommentStatus = CommentStatus.Open,
				CommentText = "Yet another review-related comment by Ringo",
				CommentAuthor = JohnId,
				CommentType = CommentType.Question,
				FilePath = "Resources/sharian.pucztaka.txt",
				CommentSnapShort = "Wright now it will disappear."
			});
			reviews.Add(review);
			// Reuses the same variable for the next review, after the previous one was added to
			// the list.
			review = new DemoReviewData
			{
				Title = "Funny code review for the Project that was never done",
				ReviewCommentText = "Another informational comment for the review",
				ReviewAuthor = PaulId,
				ReviewAssignee = GeorgeId,
				ReviewStatus = ReviewStatus.Pending
			};
			review.Files.Add("Project/ProjectFile1.cs");
			review.Files.Add("Project/ProjectFile.pas");
			review.Files.Add("Project/PythonFile.py");
			review.Reviewers.Add(new DemoReviewerData { ReviewerId = JohnId, Status = ReviewerStatus.Accepted });
			review.Reviewers.Add(new DemoReviewerData { ReviewerId = RingoId, Status = ReviewerStatus.Pending });
			review.CommentsData.Add(new DemoCommentData
			{
				CommentStatus = CommentStatus.Open,
				CommentText = "Reviewer-related comment by Ringo",
				CommentAuthor = RingoId,
				CommentType = CommentType.Question,
				FilePath = "Project/PythonFile.py",
				CommentSnapShort = "Is this your last line?"
			});
			review.CommentsData.Add(new DemoCommentData
			{
				CommentStatus = CommentStatus.Open,
				CommentText = "Another reviewer-related comment by Ringo",
				CommentAuthor = RingoId,
				CommentAssignee = GeorgeId,
				CommentType = CommentType.Defect,
				FilePath = "Project/ProjectFile.pas",
				CommentSnapShort = "Your last code review? Well, it's almost..."
			});
			review.CommentsData.Add(new DemoCommentData
			{
				CommentStatus = CommentStatus.Open,
				CommentText = "Yet another reviewer-related comment by Ringo",
				CommentAuthor = JohnId,
				CommentType = CommentType.Defect,
				FilePath = "Project/ProjectFile.pas",
				CommentSnapShort = "And maybe the last comment?"
			});
			reviews.Add(review);
			review = new DemoReviewData
			{
				Title = "End-of-live review for the Project",
				ReviewCommentText = "Informational comment for the review 2",
				ReviewAuthor = RingoId,
				ReviewAssignee = RingoId,
				ReviewStatus = ReviewStatus.Accepted
			};
			review.Files.Add("Project/ProjectFile1.cs");
			review.Files.Add("Project/ProjectFile.pas");
			review.Files.Add("Project/PythonFile.py");
			review.Reviewers.Add(new DemoReviewerData { ReviewerId = JohnId, Status = ReviewerStatus.Accepted });
			review.Reviewers.Add(new DemoReviewerData { ReviewerId = GeorgeId, Status = ReviewerStatus.Accepted });
			review.CommentsData.Add(new DemoCommentData
			{
				CommentStatus = CommentStatus.Closed,
				CommentText = "Commentary added by John for review #2",
				CommentAuthor = JohnId,
				CommentType = CommentType.Comment,
				FilePath = "Project/ProjectFile1.cs",
				CommentSnapShort = "Is it really the end?",
				ReplyAuthor = RingoId,
				ReplyText = "Yes, it seems so..."
			});
			review.CommentsData.Add(new DemoCommentData { CommentStatus = CommentStatus.Open, CommentText = "Another commentary added by John for review #2", CommentAuthor = JohnId, CommentType = CommentType.Comment, FilePath = "Project/ProjectFile1.cs", CommentSnapShort = "Unchanged backbone string.", ReplyAuthor = RingoId, ReplyText = "Agreed." });
			review.CommentsData.Add(new DemoCommentData { CommentStatus = CommentStatus.Open, CommentText = "And the last commentary added by John for review #2", CommentAuthor = GeorgeId, CommentType = CommentType.Comment, FilePath = "Project/PythonFile.py", CommentSnapShort = "What did I mean by that?", ReplyAuthor = RingoId, ReplyText = "Noted." });
			reviews.Add(review);
			return reviews;
		}

		/// <summary>
		/// Returns the demo user IDs that already exist in Users, deleted or not. It may also
		/// restore deleted demo users, but only when neither their name nor their full name
		/// clashes, ignoring case, with a live non-demo user.
		/// </summary>
		private HashSet<Guid> HandleDemoUsers()
		{
			var usersToCheckForDelete = new HashSet<Guid>();
			var existingNames = new HashSet<string>();
			var existingFullNames = new HashSet<string>();
			var userCheckList = new Dictionary<Guid, User>();
			// Enumerates the whole Users set once, building an ID lookup and the name sets used
			// for the clash checks.
			foreach (var user in _context.Users)
			{
				userCheckList[user.Id] = user;
				// Demo users and deleted users are left out of the name sets, so they never block
				// a restore.
				if (!user.IsDeleted && !_demoUsers.ContainsKey(user.Id))
				{
					// A null name is counted as an empty string, and lower-casing makes the
					// comparison case-insensitive.
					existingNames.Add((user.Name ?? string.Empty).ToLowerInvariant());
					existingFullNames.Add((user.FullName ?? string.Empty).ToLowerInvariant());
				}
			}
			foreach (var demoUserId in _demoUsers.Keys)
			{
				User existingUser;
				if (userCheckList.TryGetValue(demoUserId, out existingUser))
				{
					// An existing ID is recorded whether or not it is restored, so CreateDemoUsers
					// will not insert it again.
					usersToCheckForDelete.Add(demoUserId);
					if (existingUser.IsDeleted)
					{
						// Both checks must pass. For example, if a live user's login equals this
						// demo user's login except for letter case, the demo user stays deleted.
						if (!existingNames.Contains((existingUser.Name ?? string.Empty).ToLowerInvariant()))
						{
							if (!existingFullNames.Contains((existingUser.FullName ?? string.Empty).ToLowerInvariant()))
							{
								existingUser.IsDeleted = false;
							}
						}
					}
				}
			}
			return usersToCheckForDelete;
		}

		/// <summary>
		/// Inserts only the demo users missing from the given set, so HandleDemoUsers must run
		/// first to avoid inserting duplicate IDs.
		/// </summary>
		private void CreateDemoUsers(HashSet<Guid> usersToCheckForDelete)
		{
			// Encoded once and shared by every inserted demo user; the plain password is an empty
			// string.
			var passToEncode = PasswordEncodeHelper.EncodePassword(string.Empty);
			foreach (var user in _demoUsers)
			{
				var userId = user.Key;
				var userName = user.Value.Item1;
				var fullName = user.Value.Item2;
				if (!usersToCheckForDelete.Contains(userId))
				{
					// Each new user calls Next, so users are stamped in the dictionary's
					// enumeration order.
					_context.Users.Add(new User { Id = userId, Name = userName, Password = passToEncode, FullName = fullName, RowInfo = Next() });
				}
			}
		}
	}
}
