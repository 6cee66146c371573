/*
 * Groups one set of storage data: item collections for users, projects, reviews, comments and
 * replies, the comment positions, and the current user, licenses and a sync state reached through
 * get/set methods. The copy constructor builds new collections filled from a source snapshot.
 */
using System;
using Devart.Common;
using Devart.ReviewAssistant.Models;

internal sealed class StorageSnapshot
{
    public StorageSnapshot()
        : this(null)
    {
    }

    public StorageSnapshot(StorageSnapshot source)
    {
        Users = new GuidItemCollection<User>();
        Projects = new GuidItemCollection<Project>();
        Reviews = new GuidReviewCollection();
        Comments = new GuidItemCollection<Comment>();
        Replies = new GuidReplyCollection();
        Positions = new CommentPositions();

        // Only the collections and positions come from the source; the current user and licenses
        // are not copied and start null.
        if (source != null)
        {
            Users.AddRange(source.Users);
            Projects.AddRange(source.Projects);
            Reviews.AddRange(source.Reviews);
            Comments.AddRange(source.Comments);
            Replies.AddRange(source.Replies);
            Positions.Assign(source.Positions);
        }

        // Every new snapshot, copied or not, starts with sync state -1.
        SetSyncState(-1);
    }


    /// <summary>
    /// Readonly fields fix the collection instances for the snapshot's lifetime, though their
    /// contents can still change.
    /// </summary>
    public readonly GuidItemCollection<User> Users;
    public readonly GuidItemCollection<Project> Projects;
    public readonly GuidReviewCollection Reviews;
    public readonly GuidItemCollection<Comment> Comments;
    public readonly GuidReplyCollection Replies;
    public readonly CommentPositions Positions;

    private User _currentUser;
    private LicenseInfo[] _licenses;
    private Int32 _syncState;


    public User GetCurrentUser()
    {
        return _currentUser;
    }

    public void SetCurrentUser(User user)
    {
        _currentUser = user;
    }

    public LicenseInfo[] GetLicenses()
    {
        return _licenses;
    }

    public void SetLicenses(LicenseInfo[] licenses)
    {
        _licenses = licenses;
    }

    public Int32 GetSyncState()
    {
        return _syncState;
    }

    public void SetSyncState(Int32 syncState)
    {
        _syncState = syncState;
    }
}
