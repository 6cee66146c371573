/*
 * Enables creating a review from changesets selected in the TFS History window and points the new
 * review's repository at the server path that window shows. The base TFS action does the work;
 * this subclass supplies the window kind to match, the selection context name and the remote
 * directory.
 */
using System;
using System.ComponentModel.Composition;
using EnvDTE;
using Devart.Common;
using Devart.ReviewAssistant;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.VersionControl;
using Devart.Common.IoC;

/// <summary>
/// Action for creating new review from selected TFS revisions.
/// </summary>
internal sealed class AddReviewFromTfsHistoryAction : Devart.ReviewAssistant.AddReviewFromTfsAction
{
    public AddReviewFromTfsHistoryAction( IServiceProvider serviceProvider )
        : base( serviceProvider )
    {
    }

    protected override string VersionHistoryGuid
    {
        get { return ResourceStringLoader.DecodeString( -128138893 ); }
    }

    // The context that TfsRevisionProvider.GetRevisions (009) reads as the selection of the TFS History window:
    // the same value as 009's ReviewTextKeyWords.SelectionContext (this assembly does not reference 009).
    protected override string DocumentPath
    {
        get { return "Selection"; }
    }

    /// <inheritdoc />
    protected override bool GetEnabledInternal()
    {
        if( !base.GetEnabledInternal() )
        {
            return false;
        }

        Window window = VsDocumentUtils.ActiveWindow;
        if( window == null )
        {
            return false;
        }

        // Reading ObjectKind can throw for some windows; such windows count as having no kind,
        // which leaves the action disabled.
        string objectKind = null;
        try
        {
            objectKind = window.ObjectKind;
        }
        catch( System.InvalidCastException )
        {
            // ignore
        }
        catch( NotImplementedException )
        {
            // ignore
        }
        // The active window must be the version history window, compared case-insensitively; only
        // then is the TFS provider asked whether changesets are selected.
        bool enable = string.Equals( objectKind, VersionHistoryGuid, StringComparison.OrdinalIgnoreCase );
        if( enable )
        {
            ITfsRevisionProvider tfsRevisionProvider = GlobalServiceProvider.GetService<Devart.ReviewAssistant.VersionControl.ITfsRevisionProvider>();
            // The provider is given this action's service provider before its selection is read.
            tfsRevisionProvider.ServiceProvider = this._serviceProvider;
            enable = tfsRevisionProvider.HistoryWindowHasSelectedChangesets;
            //actvate in case mouse was clicked over menu
            window.Activate();
        }
        return enable;
    }

    protected override RepositoryInfo GetRepositoryInfo()
    {
        // When the base yields repository details, the remote directory is overwritten with the
        // history window's active server path; a null result is returned unchanged.
        RepositoryInfo repositoryInfo = base.GetRepositoryInfo();
        if (repositoryInfo != null)
        {
            repositoryInfo.RemoteDirectory = GlobalServiceProvider.GetService<Devart.ReviewAssistant.VersionControl.ITfsRevisionProvider>().TfsHistoryActiveServerPath;
        }
        return repositoryInfo;
    }
}
