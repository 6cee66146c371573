/*
 * Edits a single reply to a comment, switching between display and edit mode through IsEditing and
 * committing text through the replies change context. Entering edit mode marks the reply dirty,
 * and applying or cancelling leaves edit mode. Cancelling prompts only when the editable copy
 * differs from the stored reply. Removing a saved reply always asks first. The opening-menu
 * command raises OpeningReplyMenu for any subscribers.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Devart.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Resources;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant {
  public class ReplyViewModel : StorageEntityViewModel<Reply> {

    private ICommand _editCommand;
    private ICommand _openingMenuCommand;
    private bool _editing;
    private EventHandler _onOpeningReplyMenu;
    private bool _isManuallyAdded;

    public ReplyViewModel(Reply reply)
      : base(reply) {
      Removing.AddHandler(this, OnRemoving);
    }

    /// <summary>
    /// Backed by a private delegate that only OpeningMenuCommand invokes.
    /// </summary>
    public event EventHandler OpeningReplyMenu {
      add { _onOpeningReplyMenu += value; }
      remove { _onOpeningReplyMenu -= value; }
    }

    public string Text {
      get { return Editable.Text; }

      set {
        // PropertyChanged is raised only on a real change; assigning the same text does nothing.
        if (Editable.Text != value) {
          Editable.Text = value;
          OnPropertyChanged("Text");
        }
      }
    }

    public string ReplyAuthor {
      get {
        // Null when the reply has no author.
        if (Entity.Author != null) {
          return Entity.Author.FullName;
        }
        return null;
      }
    }

    public string ReplyDate {
      get {
        // Joins the creation time's short date and short time with a space, using the current
        // culture's formats.
        return string.Format("{0} {1}", Entity.RowInfo.Created.ToShortDateString(), Entity.RowInfo.Created.ToShortTimeString());
      }
    }

    public bool IsEditing {
      get { return _editing; }

      set {
        if (_editing != value) {
          _editing = value;
          OnPropertyChanged("IsEditing");
          // Entering edit mode sets IsDirty; leaving it does not clear IsDirty.
          if (value) {
            IsDirty = true;
          }
        }
      }
    }

    public bool IsManuallyAdded {
      get { return _isManuallyAdded; }

      set { _isManuallyAdded = value; }
    }



    public override bool CanCancelEntity {
      // Cancel is always offered, regardless of base rules.
      get { return true; }
    }

    public override bool CanApplyEntity {
      // A null or empty text blocks applying even when the base allows it.
      get { return base.CanApplyEntity && !string.IsNullOrEmpty(Text); }
    }

    public override bool CanRemoveEntity {
      get { return base.CanRemoveEntity && AccessHelper.CanRemoveReply(Entity); }
    }

    public bool CanEdit {
      get {
        // Editing needs the same access as removing. The parent comment must also be found in
        // storage and not be closed; a missing comment gives false.
        if (AccessHelper.CanRemoveReply(Entity)) {
          Comment comment = Storage.Instance.Comments.GetItemById(Entity.CommentId);
          if (comment != null && comment.Status != Common.CommentStatus.Closed) {
            return true;
          }
        }
        return false;
      }
    }

    public ICommand EditCommand {
      get {
        if (_editCommand == null) {
          _editCommand = new DelegateCommand(DoEdit);
        }
        return _editCommand;
      }
    }

    public ICommand OpeningMenuCommand {
      get {
        if (_openingMenuCommand == null) {
          _openingMenuCommand = new DelegateCommand(() => {
                                                      // Does nothing when no handler is attached.
                                                      if (_onOpeningReplyMenu != null) {
                                                        _onOpeningReplyMenu(this, EventArgs.Empty);
                                                      }
                                                    });
        }
        return _openingMenuCommand;
      }
    }


    public override bool ContainEntity(Reply entity) {
      return entity != null && entity.Id == Entity.Id;
    }

    protected override void OnApplied() {
      IsEditing = false;
    }

    protected override bool OnCanceling() {
      // Base rules must allow cancelling. If the editable copy equals the stored reply member by
      // member, cancel proceeds without a prompt; otherwise the user is asked.
      return base.OnCanceling() && (Editable.MemberwiseEquals(Entity) || MessageWindow.ShowPromptYesNo(Strings.CancelChangesQuestion));
    }

    protected override void OnCanceled() {
      base.OnCanceled();
      IsEditing = false;
    }

    protected override StorageChangeContext GetParentChangeContext() {
      return ChangeContexts.Replies.StorageContext;
    }

    protected override ItemsChangeContext<Reply> GetChangeContext(StorageChangeContext storageChangeContext) {
      return storageChangeContext.Replies;
    }

    protected override void Dispose(bool disposing) {
      Removing.RemoveHandler(this, OnRemoving);
      base.Dispose(disposing);
    }

    private void OnRemoving(object sender, CancelParamEventArgs<Reply> e) {
      // New replies are removed without a prompt.
      if (!((ReplyViewModel)sender).IsNew) {
        e.Cancel = !MessageWindow.ShowPromptYesNo(Strings.RemoveReplyQuestion);
      }
    }

    private void DoEdit() {
      IsEditing = true;
    }

    protected override OperationResult ApplyEntity() {
      // An unchanged reply returns Ok without committing.
      if (Entity.MemberwiseEquals(Editable)) {
        return OperationResult.Ok;
      }
      return ChangeContext.CommitItem(Editable);
    }
  }


}
