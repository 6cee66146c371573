/*
 * Cancels, or only tests whether it could cancel, the edit in the review, comment or reply view
 * that encloses the keyboard focus inside the board control.
 */
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant
{
  public class CancelManager
  {
    private CancelManager()
    {
    }

    public static CancelManager Instance = new CancelManager();
    
    /// <summary>
    /// Returns true when the board holds keyboard focus and an enclosing entity content control's
    /// data context is a review, comment or reply view model whose cancel command can execute. The
    /// command runs only when perform is true, so passing false just asks whether cancelling
    /// applies.
    /// </summary>
    public bool Cancel(bool perform)
    {
      var executed = perform;
      var control = View.BoardControl.GetInstance(false);
      if (control != null && control.IsKeyboardFocusWithin) {
        if (VisualTreeHelperEx.GetParentOfType<View.EntityContentControl>(System.Windows.Input.Keyboard.FocusedElement as System.Windows.DependencyObject, 
          a => {
          var entity = a.DataContext;
          var cancelCommand =
            GetCancelCommand<Review>(entity) ??
            GetCancelCommand<Comment>(entity) ??
            GetCancelCommand<Reply>(entity);
          if (cancelCommand != null && cancelCommand.CanExecute(null)) {
            if (executed) { cancelCommand.Execute(null); };
            return true;
          }
          return false;
        }) != null) { return true; }
      }
      return false;
    }

    /// <summary>
    /// Yields null when the object is not a view model for the given entity type, which lets the
    /// caller chain the three types with ??.
    /// </summary>
    private System.Windows.Input.ICommand GetCancelCommand<EntityType>(object a)
      where EntityType : ModelBase<EntityType>, IRowInfoItem, IStorageContextHolder, new()
    {
      var storageEntityViewModel = a as StorageEntityViewModel<EntityType>;
      if (storageEntityViewModel != null) {
        return storageEntityViewModel.CancelCommand;
      }
      return null;
    }
  }
}
