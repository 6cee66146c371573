/// <summary>
/// Strings of the program. Section and field names are XML element names too.
/// </summary>
internal static class Resource
{
    /// <summary>
    /// Message: an option that takes one value is repeated; {0} is the option name.
    /// </summary>
    internal static string ArgumentMustBeSingle
    {
        get
        {
            return "The option '{0}' can be given only once.";
        }
    }

    /// <summary>
    /// Message prefix: a list option has no list; the property name follows.
    /// </summary>
    internal static string ArgumentValueNull
    {
        get
        {
            return "The list of values is not created: ";
        }
    }

    /// <summary>
    /// Message: a value can't be converted; {0} is the value, {1} the converter.
    /// </summary>
    internal static string BadArgument
    {
        get
        {
            return "The value '{0}' is not valid ({1}).";
        }
    }

    /// <summary>
    /// Message: the first argument is not a command.
    /// </summary>
    internal static string CommandIsBad
    {
        get
        {
            return "Unknown command.";
        }
    }

    /// <summary>
    /// Message prefix: the option name follows.
    /// </summary>
    internal static string UnknownArgument
    {
        get
        {
            return "Unknown option: ";
        }
    }

    /// <summary>
    /// Message prefix: the exception follows.
    /// </summary>
    internal static string UnhandledException
    {
        get
        {
            return "Unhandled exception: ";
        }
    }

    /// <summary>
    /// Message: {0} is not a review role.
    /// </summary>
    internal static string EnumParseRoleError
    {
        get
        {
            return "Unknown role '{0}'.";
        }
    }

    /// <summary>
    /// Message: {0} is not a review status.
    /// </summary>
    internal static string EnumParseReviewStatusError
    {
        get
        {
            return "Unknown review status '{0}'.";
        }
    }

    /// <summary>
    /// Section: the list of reviews.
    /// </summary>
    internal static string Reviews
    {
        get
        {
            return "Reviews";
        }
    }

    /// <summary>
    /// Section: one review.
    /// </summary>
    internal static string Review
    {
        get
        {
            return "Review";
        }
    }

    /// <summary>
    /// Field: identifier.
    /// </summary>
    internal static string Id
    {
        get
        {
            return "Id";
        }
    }

    /// <summary>
    /// Field: review title.
    /// </summary>
    internal static string Title
    {
        get
        {
            return "Title";
        }
    }

    /// <summary>
    /// Field: project identifier.
    /// </summary>
    internal static string ProjectId
    {
        get
        {
            return "ProjectId";
        }
    }

    /// <summary>
    /// Field: project name.
    /// </summary>
    internal static string ProjectName
    {
        get
        {
            return "ProjectName";
        }
    }

    /// <summary>
    /// Field: status.
    /// </summary>
    internal static string Status
    {
        get
        {
            return "Status";
        }
    }

    /// <summary>
    /// Section: the review's participants.
    /// </summary>
    internal static string Participants
    {
        get
        {
            return "Participants";
        }
    }

    /// <summary>
    /// Section: one participant.
    /// </summary>
    internal static string Participant
    {
        get
        {
            return "Participant";
        }
    }

    /// <summary>
    /// Field: name.
    /// </summary>
    internal static string Name
    {
        get
        {
            return "Name";
        }
    }

    /// <summary>
    /// Field: participant role.
    /// </summary>
    internal static string Role
    {
        get
        {
            return "Role";
        }
    }

    /// <summary>
    /// Section: the review's repositories.
    /// </summary>
    internal static string Repositories
    {
        get
        {
            return "Repositories";
        }
    }

    /// <summary>
    /// Section: one repository.
    /// </summary>
    internal static string Repository
    {
        get
        {
            return "Repository";
        }
    }

    /// <summary>
    /// Field: revisions of a repository.
    /// </summary>
    internal static string Revisions
    {
        get
        {
            return "Revisions";
        }
    }

    /// <summary>
    /// Section: comment counts.
    /// </summary>
    internal static string Comments
    {
        get
        {
            return "Comments";
        }
    }

    /// <summary>
    /// Field: all comments.
    /// </summary>
    internal static string CommentsTotal
    {
        get
        {
            return "Total";
        }
    }

    /// <summary>
    /// Field: open comments.
    /// </summary>
    internal static string CommentsOpen
    {
        get
        {
            return "Open";
        }
    }

    /// <summary>
    /// Field: all defects.
    /// </summary>
    internal static string Defects
    {
        get
        {
            return "Defects";
        }
    }

    /// <summary>
    /// Field: open defects.
    /// </summary>
    internal static string DefectsOpen
    {
        get
        {
            return "DefectsOpen";
        }
    }
}
