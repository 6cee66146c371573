/*
 * Opens a review or comment from a review link. NavigateToUri raises UriNavigating and checks the
 * link's command, project and ids. It then starts one PendingNavigation, which is kept in a static
 * field until it ends. The pending navigation waits out any storage update and makes sure the
 * client is on the server the link names, switching servers and clearing stored data if needed. It
 * then fetches the item's status, aligns the filter options, and after the next storage update
 * activates the board and moves to the review and comment. GetReviewUri and GetServerUri build the
 * link and server URL forms this path reads.
 */
using System;
using System.Globalization;
using System.Web;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Resources;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant
{
    public static class ReviewUriHandler
    {
        /// <summary>
        /// The navigation in progress, or null when there is none. Only NavigateToUri sets it and
        /// only PendingNavigation.Terminate clears it, so it works as a lock: while one link is
        /// being processed, further links are refused.
        /// </summary>
        private static PendingNavigation _navigationInfo;

        public static event ParamEventHandler<Uri> UriNavigating;

        public static bool NavigateToUri(Uri reviewUri)
        {
            // Listeners hear of every link, including ones that are not review links and ones
            // refused by the checks below.
            if (UriNavigating != null)
            {
                UriNavigating(null, ParamEventArgs.From(reviewUri));
            }

            if (!IsReviewUri(reviewUri))
            {
                return false;
            }

            // A link that arrives before the previous navigation calls Terminate is dropped
            // without any message.
            if (_navigationInfo != null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(reviewUri.Project()))
            {
                MessageWindow.Show(Strings.ReviewUriHandlerFailedOpenReview, MessageIconType.Error, Strings.ReviewUriHandlerProjectNotSpecified);
                return false;
            }

            // At least one id is needed; a project alone is not enough. Zero means absent, as in
            // GetReviewUri, which leaves zero ids out of the link.
            if (reviewUri.ReviewId() == 0 && reviewUri.CommentId() == 0)
            {
                MessageWindow.Show(Strings.ReviewUriHandlerFailedOpenReview, MessageIconType.Error, Strings.ReviewUriHandlerResourceNotFound);
                return false;
            }

            _navigationInfo = new PendingNavigation(reviewUri);
            _navigationInfo.Start();
            return true;
        }


        /// <summary>
        /// Whether the link's command is the one NavigateToUri opens ("Review", in any case); the
        /// project and the ids it then reads are the link's UriExtensions.Project, ReviewId and CommentId.
        /// </summary>
        public static bool IsReviewUri(Uri reviewUri)
        {
            string commandName = reviewUri.CommandName().ToUpperInvariant();
            return commandName == "REVIEW";
        }

        /// <summary>
        /// Builds the URI to a review.
        /// </summary>
        /// <param name="reviewNumericId">The numeric ID of a sought review.</param>
        /// <param name="project">Project name.</param>
        /// <returns>Review URI.</returns>
        public static string GetReviewUri(int reviewNumericId, string project)
        {
            return GetReviewUri(reviewNumericId, 0, project);
        }

        /// <summary>
        /// Builds the URI to a review or a comment in the form NavigateToUri reads (ReviewUriParser's
        /// scheme, the server's host, port and service name, the command "Review" and the query keys
        /// of UriExtensions), e.g. devartreview://host:8765/ra/Review?project=P1&amp;reviewId=12&amp;commentId=3.
        /// A zero id is left out.
        /// </summary>
        public static string GetReviewUri(int reviewNumericId, int commentNumericId, string project)
        {
            Uri serverUri = new Uri(ReviewAssistantOptions.Instance.ConnectionOptions.ServerUrl);
            string serviceName = serverUri.Segments.Length > 1 ? serverUri.Segments[1].TrimEnd('/') : string.Empty;
            string uri = string.Format(CultureInfo.InvariantCulture, "{0}://{1}:{2}/{3}/Review?project={4}",
                ReviewUriParser.UriScheme, serverUri.Host, serverUri.Port, serviceName, Uri.EscapeDataString(project ?? string.Empty));
            if (reviewNumericId != 0)
                uri += "&reviewId=" + reviewNumericId.ToString(CultureInfo.InvariantCulture);
            if (commentNumericId != 0)
                uri += "&commentId=" + commentNumericId.ToString(CultureInfo.InvariantCulture);
            return uri;
        }


        /// <summary>
        /// The server URL a link names, in the form of the client's server URL
        /// (ProductResources.DefaultServerUrl): e.g. http://host:8765/ra/server/8765/ for
        /// devartreview://host:8765/ra/Review?...
        /// </summary>
        public static UriBuilder GetServerUri(Uri reviewUri, string scheme)
        {
            return new UriBuilder(scheme, reviewUri.Host, reviewUri.Port,
                string.Format(CultureInfo.InvariantCulture, "{0}/server/{1}/", reviewUri.ServiceName(), reviewUri.Port));
        }


        /// <summary>
        /// Returns false only when a needed server switch fails. A switch is needed when storage is
        /// empty, when the configured URL cannot be parsed, or when it differs from the URL the
        /// link names.
        /// </summary>
        private static bool EnsureSameServer(Uri reviewUri)
        {
            Uri currentServerUri = null;

            // A link on port 80 is taken to mean the default port, so each scheme tried gets its
            // own default. For example, host:80 tried over https becomes port 443.
            bool useDefaultPort = reviewUri.Port == GetDefaultPort(Uri.UriSchemeHttp);

            string schemeToUse = Uri.UriSchemeHttp;
            try
            {
                // The link is tried with the configured server's scheme first. If the configured
                // URL is malformed, http is used and currentServerUri stays null, which forces a
                // switch.
                currentServerUri = new Uri(ReviewAssistantOptions.Instance.ConnectionOptions.ServerUrl);
                schemeToUse = currentServerUri.Scheme;
            }
            catch (UriFormatException)
            {
            }

            var newServerUri = GetServerUri(reviewUri, schemeToUse);
            // An empty storage forces the switch even when the URLs match, so connection and login
            // are still checked.
            if (Storage.Instance.IsEmpty || currentServerUri == null || !newServerUri.Uri.Equals(currentServerUri))
            {
                if (NavigateToNewServer(newServerUri, useDefaultPort))
                {
                    // Stored data from the previous server is cleared only after connecting and
                    // logging in to the new one has succeeded.
                    Storage.Instance.ClearData();
                }
                else
                {
                    return false;
                }
            }
            return true;
        }


        private static int GetDefaultPort(string scheme)
        {
            if (scheme == Uri.UriSchemeHttps)
            {
                return 443;
            }

            return 80;
        }


        /// <summary>
        /// Makes at most two attempts: first the given scheme, then the other of http and https.
        /// Each candidate is written into the connection options before its check. The old URL is
        /// put back only if neither attempt connects.
        /// </summary>
        private static bool NavigateToNewServer(UriBuilder newServerUri, bool useDefaultPort)
        {
            bool result = false;
            ConnectionOptions connOptions = ReviewAssistantOptions.Instance.ConnectionOptions;
            string currentServerUri = connOptions.ServerUrl;

            bool isSwitchedScheme = false;
            do
            {
                if (useDefaultPort)
                {
                    newServerUri.Port = GetDefaultPort(newServerUri.Scheme);
                }

                connOptions.ServerUrl = newServerUri.Uri.AbsoluteUri;
                if (Storage.Instance.CheckServerConnection())
                {
                    // Once a connection succeeds, the new URL is kept even if CheckLogin then
                    // fails. Clearing currentServerUri stops the restore below.
                    currentServerUri = null;
                    result = Storage.Instance.CheckLogin();
                    break;
                }

                if (newServerUri.Scheme == Uri.UriSchemeHttp)
                {
                    newServerUri.Scheme = Uri.UriSchemeHttps;
                }
                else
                {
                    newServerUri.Scheme = Uri.UriSchemeHttp;
                }

                // The flag becomes true after the first failure, which repeats the loop. It
                // becomes false after the second failure, which ends it.
                isSwitchedScheme = !isSwitchedScheme;
            } while (isSwitchedScheme);
            
            if (currentServerUri != null)
            {
                connOptions.ServerUrl = currentServerUri;
            }
            connOptions.Update();

            // After two failures the scheme has been flipped twice, back to the first one tried.
            // The message names that scheme, with its default port reapplied when the link used
            // port 80.
            if (!result)
            {
                if (useDefaultPort)
                {
                    newServerUri.Port = GetDefaultPort(newServerUri.Scheme);
                }

                MessageWindow.Show(
                    Strings.ReviewUriHandlerFailedOpenReview,
                    MessageIconType.Error,
                    string.Format(CultureInfo.InvariantCulture, Strings.ReviewUriHandlerConnectionFailed, newServerUri.Uri.AbsoluteUri));
            }

            return result;
        }

        /// <summary>
        /// One navigation's state. Every path through it ends in Terminate, which releases the
        /// static lock.
        /// </summary>
        private sealed class PendingNavigation
        {
            private readonly Uri _reviewUri;
            private ReviewStatusData _statusData;

            public PendingNavigation(Uri reviewUri)
            {
                _reviewUri = reviewUri;
            }

            internal void Start()
            {
                // While storage is updating, GetReview is deferred to the next Updated event.
                // OnSynchronized removes itself first, so the deferred call runs only once.
                if (Storage.Instance.IsInUpdate)
                {
                    Storage.Instance.Updated.AddHandler(this, OnSynchronized);
                    return;
                }

                GetReview();
            }

            private void Terminate()
            {
                _navigationInfo = null;
            }


            /// <summary>
            /// Получает Review по ссылке.
            /// </summary>
            private void GetReview()
            {
                if (!EnsureSameServer(_reviewUri))
                {
                    Terminate();
                    return;
                }

                ReviewStatusData statusData = Storage.Instance.GetReviewStatus(_reviewUri.Project(), _reviewUri.ReviewId(), _reviewUri.CommentId());
                // A null status means the project and ids match nothing, so the navigation ends
                // with an error message.
                if (statusData == null)
                {
                    MessageWindow.Show(
                        Strings.ReviewUriHandlerFailedOpenReview,
                        MessageIconType.Error,
                        Strings.ReviewUriHandlerResourceNotFound);
                    Terminate();
                    return;
                }

                _statusData = statusData;

                FilterOptions filter = ReviewAssistantOptions.Instance.FilterOptions;
                // When the status carries a row version, it is copied into the filter's
                // VersionSince.
                if (statusData.ReviewRowVersion.HasValue)
                {
                    filter.VersionSince = statusData.ReviewRowVersion;
                }

                // The project filter already fits when it shows all projects or is set to the
                // item's project.
                bool sameProject = filter.ProjectFilter.FilterType == ProjectFilterType.All || filter.ProjectFilter.ProjectId == statusData.ProjectId;

                // The handler is added before GetData or the filter change, so an Updated event
                // raised during either step reaches OnDataUpdated.
                Storage.Instance.Updated.AddHandler(this, OnDataUpdated);

                // If both project and filter type already match, the data is reloaded directly.
                // Otherwise the changed values are set between BeginUpdate and EndUpdate.
                if (sameProject && filter.FilterType == statusData.FilterType)
                {
                    Storage.Instance.GetData(true);
                    return;
                }

                filter.BeginUpdate();
                try
                {
                    if (!sameProject)
                    {
                        filter.ProjectFilter = new ProjectFilter(statusData.ProjectId);
                    }
                    filter.FilterType = statusData.FilterType;
                }
                finally
                {
                    filter.EndUpdate();
                }
            }


            private void OnSynchronized(object sender, StorageChangeEventArgs args)
            {
                Storage.Instance.Updated.RemoveHandler(this, OnSynchronized);

                GetReview();
            }


            /// <summary>
            /// A one-shot handler. It moves to the item recorded by GetReview and then releases the
            /// lock.
            /// </summary>
            private void OnDataUpdated(object sender, StorageChangeEventArgs args)
            {
                Storage.Instance.Updated.RemoveHandler(this, OnDataUpdated);

                NavigateToItem(_statusData);
                Terminate();
            }


            private void NavigateToItem(ReviewStatusData statusData)
            {
                GlobalServiceProvider.GetService<IToolWindowManager>().ActivateToolWindow(ToolWindowType.Board, null);
                // The board is activated and its view filter options are reset before the item is
                // selected.
                ViewOptions.Instance.FilterOptions.Reset();

                // Guid.Empty marks an absent id. Items not found in storage are skipped without a
                // message. When both ids are set, the review is shown first, then the comment.
                if (statusData.ReviewId != Guid.Empty)
                {
                    Review review = Storage.Instance.Reviews.GetItemById(statusData.ReviewId);
                    if (review != null)
                    {
                        EventAggregator.Instance.ToReview(review);
                    }
                }

                if (statusData.CommentId != Guid.Empty)
                {
                    Comment comment = Storage.Instance.Comments.GetItemById(statusData.CommentId);
                    if (comment != null)
                    {
                        EventAggregator.Instance.ToComment(comment);
                    }
                }
            }
        }
    }
}
