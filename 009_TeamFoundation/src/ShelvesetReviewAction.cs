/*
 * Builds a review from a shelveset's pending changes, with one repository entry per dictionary
 * key. The constructor stores the change map and the shelveset, and takes the project of the first
 * repository. CreateReviewInstance reads both to build the review, and GetWritableProjects offers
 * only that stored project.
 */
using System.Collections.Generic;
using System.Linq;
using Devart.Common;
using Devart.ReviewAssistant;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.VersionControl;
using Microsoft.TeamFoundation.VersionControl.Client;

internal sealed class ShelvesetReviewAction : AddReviewAction
{
    public ShelvesetReviewAction(Dictionary<Repository, VCRevisionChangeSet> changes, Shelveset shelveset)
        : base(null)
    {
        myChanges = changes;
        myShelveset = shelveset;
        // With a null or empty map the project stays null, so GetWritableProjects then returns an
        // empty list.
        if (myChanges != null && (changes.Count > 0))
            myProject = changes.First().Key.Project;
    }

    protected sealed override Review CreateReviewInstance()
    {
        Review review = base.CreateReviewInstance();
        // Only the first linked work item supplies the title; with none, the base title is kept.
        if (myShelveset.WorkItemInfo != null && myShelveset.WorkItemInfo.Length > 0)
            review.Title = myShelveset.WorkItemInfo[0].WorkItem.Title;
        // One revision id stands for the whole shelveset and is shared by every repository's
        // edition.
        var revisionId = new VCShelveset(myShelveset.Name, myShelveset.OwnerName).ToRevisionId();
        foreach (var change in myChanges)
        {
            var repository = change.Key;
            var repositoryItem = new ReviewRepository()
            {
                Id = GuidHelper.NewGuid(),
                Review = review,
                RowInfo = RowInfo.Now
            };
            repositoryItem.Repository = repository;
            var edition1 = new ReviewEdition()
                {
                    EditionNo = 1,
                    Id = GuidHelper.NewGuid(),
                    ReviewRepository = repositoryItem,
                    Revisions = new RevisionSet(revisionId),
                    RowInfo = RowInfo.Now
                };
            repositoryItem.Editions.Add(edition1);
            using (var connection = VCConnectionFactory.CreateConnection(repository))
            {
                var changedList = change.Value.Changes;
                // A repository without changes aborts the whole review with null, dropping
                // repositories already built.
                if (changedList == null || changedList.Count == 0)
                    return null;
                // The edition's base is the parent of the shelveset revision; if that lookup
                // fails, null is returned too.
                var parentRevisionResult = connection.GetParentRevisionId(edition1.Revisions.FirstRevision);
                if (parentRevisionResult.ResultType != VCOperationResultType.Success)
                    return null;
                edition1.BaseRevision = parentRevisionResult.Value;
                foreach (var c in changedList)
                {
                    // Each change becomes one file item holding its change type and relative path.
                    edition1.FileItems.Add(new FileItem()
                        {
                            Id = GuidHelper.NewGuid(),
                            ReviewEdition = edition1,
                            Operation = c.ChangeType,
                            RelativePath = c.RelativeFilePath,
                            RowInfo = RowInfo.Now
                        });
                }
            }
            // The repository is attached only after its edition is filled, so an early return
            // never leaves a half-built entry.
            review.Repositories.Add(repositoryItem);
        }
        return review;
    }

    protected override IList<Project> GetWritableProjects()
    {
        var result = new List<Project>();
        if (myProject != null)
            result.Add(myProject);
        return result;
    }

    private Dictionary<Repository, VCRevisionChangeSet> myChanges;
    private Shelveset myShelveset;
    private Project myProject;
}
