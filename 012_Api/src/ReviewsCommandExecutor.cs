using System;
using System.Collections.Generic;
using System.Globalization;
using Devart.ReviewAssistant.Api;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;

/// <summary>
/// Executor class for "reviews" comamnd.
/// </summary>
internal sealed class ReviewsCommandExecutor : CommandExecutorBase
{
    /// <summary>
    /// Command parameter.
    /// </summary>
    private readonly ReviewsParameters parameters = new ReviewsParameters();

    /// <summary>
    /// Initializes a new instance of the <see cref="ReviewsCommandExecutor" /> class.
    /// </summary>
    public ReviewsCommandExecutor()
    {
    }

    #region Protected Properties

    /// <summary>
    /// Gets the command name of this executor class.
    /// </summary>
    protected override string CommandName
    {
        get
        {
            return "reviews";
        }
    }

    /// <summary>
    /// Gets the command parameters.
    /// </summary>
    /// <returns>The command parameters.</returns>
    protected override ParametersBase GetParameters()
    {
        return this.parameters;
    }
    #endregion

    #region Protected  Methods

    /// <summary>
    /// Executes protected by this operation.
    /// </summary>
    /// <param name="output">Easy output stream.</param>
    /// <param name="serverService">Server service. Provides all server functionality.</param>
    /// <param name="loginInfo">Login info of client.</param>
    /// <returns>Operation Result.</returns>
    protected override OperationResult ExecuteProtected(IReportWriter output, IReviewAssistantService serverService, LoginInfo loginInfo)
    {
        ReviewsFilter filter = this.GetFilter();

        ReviewsApiInfo infoReviews;
        OperationResult result = serverService.GetReviews(loginInfo, filter, out infoReviews);

        if (!result.IsOk)
        {
            return result;
        }

        output.BeginDocument();

        output.BeginSection(Resource.Reviews);
        foreach (var review in infoReviews.Reviews)
        {
            this.ShowReview(output, review);
        }

        output.EndSection();

        output.EndDocument();
        return OperationResult.Ok;
    }

    /// <summary>
    /// Converts string role must be in file.
    /// </summary>
    /// <param name="input">Source string.</param>
    /// <returns>
    /// List of review roles.
    /// </returns>
    private static List<ReviewRole> ConvertStringToRoles(List<string> input)
    {
        List<ReviewRole> roles = new List<ReviewRole>();
        var editorLocalizeDescription = EnumDescription.FromValue(ReviewRole.Assignee).Description;
        foreach (var role in input)
        {
            if (editorLocalizeDescription.Equals(role, StringComparison.OrdinalIgnoreCase))
            {
                roles.Add(ReviewRole.Assignee);
                continue;
            }

            ReviewRole value;
            if (!Enum.TryParse(role, true, out value))
            {
                throw new ReviewAssistantApiException(ErrorKind.BadArgument, string.Format(CultureInfo.CurrentCulture, Resource.EnumParseRoleError, role));
            }

            roles.Add(value);
        }

        return roles;
    }

    /// <summary>
    /// Converts string review status were set in command line to this must be in it.
    /// </summary>
    /// <param name="input">Source string.</param>
    /// <returns>List of review status were set in command line for query filter.</returns>
    private static List<ReviewStatus> ConvertStringToRStatuses(List<string> input)
    {
        List<ReviewStatus> result = new List<ReviewStatus>();
        foreach (var status in input)
        {
            ReviewStatus value;
            if (!Enum.TryParse(status, true, out value))
            {
                throw new ReviewAssistantApiException(ErrorKind.BadArgument, string.Format(CultureInfo.CurrentCulture, Resource.EnumParseReviewStatusError, status));
            }

            result.Add(value);
        }

        return result;
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Outputs the <paramref name="info" /> to specifies <paramref name="output" />.
    /// </summary>
    /// <param name="output">Easy output stream.</param>
    /// <param name="info">Reveiew info to output.</param>
    private void ShowReview(IReportWriter output, ReviewApiInfo info)
    {
        output.BeginSection(Resource.Review);

        output.WriteField(Resource.Id, info.Review.Id.ToString());
        output.WriteField(Resource.Title, info.Review.Title);
        output.WriteField(Resource.ProjectId, info.Project.Id.ToString());
        output.WriteField(Resource.ProjectName, info.Project.Name);
        output.WriteField(Resource.Status, EnumDescription.GetText(info.Review.Status));

        if (this.parameters.VerboseMode)
        {
            output.BeginSection(Resource.Participants);
            foreach (ParticipantApiInfo participant in info.Participants)
            {
                output.BeginSection(Resource.Participant);
                output.WriteField(Resource.Id, participant.Id.ToString());
                output.WriteField(Resource.Name, participant.Name);
                output.WriteField(Resource.Role, EnumDescription.FromValue(participant.Role).Description);

                if (participant.Role == ReviewRole.Reviewer)
                {
                    output.WriteField(Resource.Status, EnumDescription.GetText(participant.State));
                }

                output.EndSection();
            }

            output.EndSection();

            output.BeginSection(Resource.Repositories);
            foreach (RepositoryApiInfo repository in info.Repositories)
            {
                output.BeginSection(Resource.Repository);
                output.WriteField(Resource.Id, repository.Id.ToString());
                output.WriteField(Resource.Name, repository.Name);
                output.WriteField(Resource.Revisions, repository.Revisions);
                output.EndSection();
            }

            output.EndSection();

            output.BeginSection(Resource.Comments);
            output.WriteField(Resource.CommentsTotal, info.CommentsTotal.ToString(CultureInfo.InvariantCulture));
            output.WriteField(Resource.CommentsOpen, info.CommentsOpen.ToString(CultureInfo.InvariantCulture));
            output.WriteField(Resource.Defects, info.Defects.ToString(CultureInfo.InvariantCulture));
            output.WriteField(Resource.DefectsOpen, info.DefectsOpen.ToString(CultureInfo.InvariantCulture));
            output.EndSection();
        }

        output.EndSection();
    }

    /// <summary>
    /// This command parameters to filter query.
    /// </summary>
    /// <returns>Filter for users.</returns>
    private ReviewsFilter GetFilter()
    {
        ReviewsFilter filter = new ReviewsFilter()
        {
            Comments = this.parameters.Comment,
            Titles = this.parameters.Title,
            Projects = this.parameters.Project,
            Revisions = this.parameters.Revision,
            Users = this.parameters.User,

            CreatedSince = this.parameters.CreatedSince,
            CreatedTill = this.parameters.CreatedTill,

            ModifiedSince = this.parameters.ModifiedSince,
            ModifiedTill = this.parameters.ModifiedTill,

            VerboseMode = parameters.VerboseMode,

            Roles = ConvertStringToRoles(this.parameters.Role),
            Statuses = ConvertStringToRStatuses(this.parameters.Status),

            Limit = this.parameters.Limit
        };

        return filter;
    }
    #endregion
}
