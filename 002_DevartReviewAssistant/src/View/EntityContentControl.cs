/*
 * Written from its callers: the base of the controls that show one entity's view model (review,
 * comment, reply, repository, participant, project member). CancelManager looks for the nearest one
 * above the focused element and cancels the edit of its DataContext.
 */
namespace Devart.ReviewAssistant.View
{
    public class EntityContentControl : DisposableControl
    {
        public EntityContentControl()
        {
        }
    }
}
