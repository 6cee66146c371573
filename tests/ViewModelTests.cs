using System;
using System.Collections.Generic;
using System.Linq;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Xunit;

namespace Devart.ReviewAssistant.Tests
{
  // The rules 002's jobs rest on, run without WPF: the board's review filter, the review link the
  // client copies and the transitions the review and comment commands offer. No view model is made
  // here (their commands need WPF); the tests call the code the view models call.
  public class ViewModelTests
  {
    [Fact]
    public void ReviewFilterKeepsTheReviewsTheSearchTextFinds()
    {
      var storage = new TestStorage();
      User alice = storage.AddUser("Alice Smith");
      User bob = storage.AddUser("Bob Jones");
      User carol = storage.AddUser("Carol White");
      User dave = storage.AddUser("Dave Brown");
      Review parser = storage.AddReview(11, "Fix the parser", alice, bob, null, "1111aaaa2222bbbb");
      Review logging = storage.AddReview(12, "Add logging", dave, null, null, "abcdef1234567890");
      Review refactor = storage.AddReview(13, "Refactor the store", dave, null, carol, "9999cccc8888dddd");
      var reviews = new ItemsChangeContext<Review>(ChangeContexts.Reviews.StorageContext, storage.ReviewItems);

      Assert.Equal(new[] { parser, logging, refactor }, Filter(reviews, string.Empty));
      Assert.Equal(new[] { parser }, Filter(reviews, "alice"));          // the author's name
      Assert.Equal(new[] { parser }, Filter(reviews, "JONES"));          // the moderator's name, any case
      Assert.Equal(new[] { refactor }, Filter(reviews, "carol"));        // a reviewer's name
      Assert.Equal(new[] { logging }, Filter(reviews, "12"));            // the review number
      Assert.Equal(new[] { logging }, Filter(reviews, "abcdef12"));      // the first 8 characters of a revision
      Assert.Empty(Filter(reviews, "abcd"));                             // a shorter revision must be whole
      Assert.Equal(new[] { parser, refactor }, Filter(reviews, "the"));  // in the title
      Assert.Empty(Filter(reviews, "nothing like it"));

      // A review the user is still writing (not saved yet) stays in the list whatever the search.
      var draft = new Review { Id = Guid.NewGuid(), Title = "Draft" };
      reviews.AddItem(draft);
      Assert.Equal(new[] { draft }, Filter(reviews, "nothing like it"));
      Assert.Equal(4, Filter(reviews, string.Empty).Length);

      // A review of a shelveset is found by the shelveset's name, in any case.
      Review shelved = storage.AddReview(14, "Shelved work", dave, null, null, VCShelveset.ToRevisionId("NightlyBuild", "dave"));
      Assert.Equal(new[] { draft, shelved }, Filter(reviews, "Nightly"));
    }

    [Fact]
    public void ALinkTheClientCopiesOpensTheSameReviewAndComment()
    {
      ConnectionOptions options = ReviewAssistantOptions.Instance.ConnectionOptions;
      string serverUrl = options.ServerUrl;
      try
      {
        options.ServerUrl = "http://review-host:8765/ra/server/8765/";
        ReviewUriParser.Register();

        var commentLink = new Uri(ReviewUriHandler.GetReviewUri(12, 3, "Big & bold project"));
        Assert.Equal(ReviewUriParser.UriScheme, commentLink.Scheme);
        Assert.True(ReviewUriHandler.IsReviewUri(commentLink));
        Assert.Equal("Big & bold project", commentLink.Project());
        Assert.Equal(12, commentLink.ReviewId());
        Assert.Equal(3, commentLink.CommentId());
        Assert.Equal("review-host", commentLink.Host);
        Assert.Equal(8765, commentLink.Port);
        Assert.Equal("ra", commentLink.ServiceName());

        var reviewLink = new Uri(ReviewUriHandler.GetReviewUri(40, "P1"));
        Assert.True(ReviewUriHandler.IsReviewUri(reviewLink));
        Assert.Equal("P1", reviewLink.Project());
        Assert.Equal(40, reviewLink.ReviewId());
        Assert.Equal(0, reviewLink.CommentId());

        // A comment outside any review: the link carries the comment alone.
        var projectCommentLink = new Uri(ReviewUriHandler.GetReviewUri(0, 7, "P1"));
        Assert.True(ReviewUriHandler.IsReviewUri(projectCommentLink));
        Assert.Equal(0, projectCommentLink.ReviewId());
        Assert.Equal(7, projectCommentLink.CommentId());

        // The handler refuses a link to something else.
        Assert.False(ReviewUriHandler.IsReviewUri(new Uri("devartreview://review-host:8765/ra/Board?project=P1&reviewId=40")));
      }
      finally
      {
        options.ServerUrl = serverUrl;
      }
    }

    [Fact]
    public void ALinkToTheConnectedServerOpensThereAndOneToAnotherHostGoesToANewServer()
    {
      ConnectionOptions options = ReviewAssistantOptions.Instance.ConnectionOptions;
      string serverUrl = options.ServerUrl;
      try
      {
        options.ServerUrl = BindingHelper.DefaultUrl;
        ReviewUriParser.Register();

        // EnsureSameServer opens the review where it is when the link's server equals the client's.
        var ownLink = new Uri(ReviewUriHandler.GetReviewUri(12, "P1"));
        Assert.Equal(new Uri(options.ServerUrl), ReviewUriHandler.GetServerUri(ownLink, Uri.UriSchemeHttp).Uri);
        var otherLink = new Uri(ownLink.AbsoluteUri.Replace("localhost", "other-host"));
        Assert.NotEqual(new Uri(options.ServerUrl), ReviewUriHandler.GetServerUri(otherLink, Uri.UriSchemeHttp).Uri);
      }
      finally
      {
        options.ServerUrl = serverUrl;
      }
    }

    [Fact]
    public void ReviewCommandsOfferTheWorkflowsTransitions()
    {
      var moderator = new List<ReviewRole> { ReviewRole.Moderator };
      var reviewer = new List<ReviewRole> { ReviewRole.Reviewer };
      var author = new List<ReviewRole> { ReviewRole.Assignee };

      // An open review: the moderator may close it, nobody may reopen it.
      Assert.True(ReviewViewModel.CanDoTransition(ReviewTransitionType.Close, moderator, ReviewStatus.Pending, null, false));
      Assert.False(ReviewViewModel.CanDoTransition(ReviewTransitionType.Reopen, moderator, ReviewStatus.Pending, null, false));

      // A reviewer who has not reviewed yet may complete, but not close or reopen for himself.
      Assert.True(ReviewViewModel.CanDoTransition(ReviewTransitionType.Complete, reviewer, ReviewStatus.Pending, ReviewerStatus.Pending, false));
      Assert.False(ReviewViewModel.CanDoTransition(ReviewTransitionType.Close, reviewer, ReviewStatus.Pending, ReviewerStatus.Pending, false));
      Assert.False(ReviewViewModel.CanDoTransition(ReviewTransitionType.ReopenForMe, reviewer, ReviewStatus.Pending, ReviewerStatus.Pending, false));
      Assert.True(ReviewViewModel.CanDoTransition(ReviewTransitionType.ReopenForMe, reviewer, ReviewStatus.ReworkNeeded, ReviewerStatus.Accepted, false));

      // The author reopens a closed review and answers a review that requires a response.
      Assert.True(ReviewViewModel.CanDoTransition(ReviewTransitionType.Reopen, author, ReviewStatus.Closed, null, false));
      Assert.True(ReviewViewModel.CanDoTransition(ReviewTransitionType.ReopenRequireResponse, author, ReviewStatus.ResponseRequired, ReviewerStatus.ResponseRequired, false));

      // Closing a completed review is the author's only in the simple workflow.
      Assert.True(ReviewViewModel.CanDoTransition(ReviewTransitionType.Close, author, ReviewStatus.Accepted, null, true));
      Assert.False(ReviewViewModel.CanDoTransition(ReviewTransitionType.Close, author, ReviewStatus.Accepted, null, false));
    }

    [Fact]
    public void CommentStatusCommandsOfferTheWorkflowsTransitions()
    {
      var assignee = new List<CommentRole> { CommentRole.Assignee };
      var author = new List<CommentRole> { CommentRole.Creator };
      var reviewer = new List<CommentRole> { CommentRole.Reviewer };

      // Finish (the "fixed" command): the assignee, from Open only.
      Assert.True(CommentStatusRules.CanDoTransition(CommentTransitionType.Finish, assignee, CommentStatus.Open, true));
      Assert.False(CommentStatusRules.CanDoTransition(CommentTransitionType.Finish, assignee, CommentStatus.Fixed, true));
      Assert.False(CommentStatusRules.CanDoTransition(CommentTransitionType.Finish, reviewer, CommentStatus.Open, true));

      // Close: a defect, or any comment outside the simple workflow, only once it is fixed.
      Assert.Equal(CommentTransitionType.CloseStrict, CommentStatusRules.GetCloseTransition(true, true));
      Assert.Equal(CommentTransitionType.CloseStrict, CommentStatusRules.GetCloseTransition(false, false));
      Assert.Equal(CommentTransitionType.CloseRegular, CommentStatusRules.GetCloseTransition(false, true));
      Assert.False(CanClose(author, CommentStatus.Open, true, true));
      Assert.True(CanClose(author, CommentStatus.Fixed, true, true));
      Assert.True(CanClose(author, CommentStatus.Open, false, true));
      Assert.False(CanClose(author, CommentStatus.Open, false, false));
      Assert.False(CanClose(assignee, CommentStatus.Fixed, true, true));

      // Reopen: a reviewer or the author, from Fixed or Closed.
      Assert.True(CommentStatusRules.CanDoTransition(CommentTransitionType.Reopen, reviewer, CommentStatus.Closed, false));
      Assert.True(CommentStatusRules.CanDoTransition(CommentTransitionType.Reopen, author, CommentStatus.Fixed, true));
      Assert.False(CommentStatusRules.CanDoTransition(CommentTransitionType.Reopen, author, CommentStatus.Open, true));
      Assert.False(CommentStatusRules.CanDoTransition(CommentTransitionType.Reopen, assignee, CommentStatus.Closed, true));
    }

    private static bool CanClose(IList<CommentRole> roles, CommentStatus status, bool hasDefect, bool simpleWorkflow)
    {
      return CommentStatusRules.CanDoTransition(CommentStatusRules.GetCloseTransition(hasDefect, simpleWorkflow), roles, status, hasDefect);
    }

    private static Review[] Filter(ItemsChangeContext<Review> reviews, string searchText)
    {
      ViewOptions.Instance.FilterOptions.SearchText = searchText;
      try
      {
        Type filterType = typeof(ReviewViewModel).Assembly.GetType("Devart.ReviewAssistant.ReviewViewFilter", true);
        var filter = (ViewFilter<Review>)Activator.CreateInstance(filterType, reviews, ChangeContexts.Comments);
        return filter.FilterItems().ToArray();
      }
      finally
      {
        ViewOptions.Instance.FilterOptions.SearchText = string.Empty;
      }
    }

    // The items a test makes, in place of the store's synchronizers.
    private sealed class TestStorage : IStorageContext
    {
      private readonly ItemsById<User> _users = new ItemsById<User>();

      public TestStorage()
      {
        ReviewItems = new ItemList<Review>();
      }

      public ItemList<Review> ReviewItems { get; private set; }

      public IItemsContext<Comment> Comments { get { return new ItemsById<Comment>(); } }
      public IItemsContext<User> Users { get { return _users; } }
      public IItemsContext<Project> Projects { get { return new ItemsById<Project>(); } }
      public IItemsContext<Reply> Replies { get { return new ItemsById<Reply>(); } }
      public IItemsContext<Review> Reviews { get { return ReviewItems; } }
      public IItemsContext<Repository> Repositories { get { return new ItemsById<Repository>(); } }

      public User AddUser(string fullName)
      {
        var user = new User { Id = Guid.NewGuid(), Name = fullName.Split(' ')[0], FullName = fullName };
        _users.Items[user.Id] = user;
        return user;
      }

      public Review AddReview(int numericId, string title, User author, User moderator, User reviewer, string revision)
      {
        var review = new Review { Id = Guid.NewGuid(), NumericId = numericId, Title = title, Context = this };
        review.Author = author;
        review.Moderator = moderator;
        if (reviewer != null)
          review.Reviewers.Add(new Reviewer { Id = Guid.NewGuid(), Review = review, User = reviewer });
        var repository = new ReviewRepository { Id = Guid.NewGuid(), Review = review, RowInfo = RowInfo.Now };
        repository.Editions.Add(new ReviewEdition { Id = Guid.NewGuid(), EditionNo = 1, ReviewRepository = repository, Revisions = new RevisionSet(revision), RowInfo = RowInfo.Now });
        review.Repositories.Add(repository);
        ReviewItems.List.Add(review);
        return review;
      }
    }

    private sealed class ItemList<T> : ItemsContext<T>
      where T : ModelBase<T>, IRowInfoItem, IStorageContextHolder, IGuidItem, new()
    {
      public readonly List<T> List = new List<T>();

      public override IList<T> Items { get { return List; } }

      public override T GetItemById(Guid id)
      {
        return List.FirstOrDefault(item => item.Id == id);
      }

      public override OperationResult CommitItem(T newItem)
      {
        throw new NotSupportedException();
      }
    }

    private sealed class ItemsById<T> : IItemsContext<T>
      where T : ModelBase<T>, IRowInfoItem, new()
    {
      public readonly Dictionary<Guid, T> Items = new Dictionary<Guid, T>();

      public T GetItemById(Guid id)
      {
        T item;
        return Items.TryGetValue(id, out item) ? item : null;
      }
    }
  }
}
