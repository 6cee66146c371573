/*
 * Keeps a flat observable list for the comments pane in step with its root element, rebuilding it
 * from scratch whenever the review model, the comment entities or the layout option changes. The
 * review view model and a separator head the list unless the three-column layout is active. The
 * entities follow, then one trailing adornment, and a single Reset notification is raised after
 * each rebuild.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Devart.Common;
using Devart.ReviewAssistant;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Resources;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.VersionControl;

internal sealed class ViewModelList : ObservableCollection<ViewModelBase>
{
    private readonly CommentsViewModel rootElement;
    public ViewModelList(CommentsViewModel rootElement)
    {
        this.rootElement = rootElement;
        this.rootElement.AddChangedHandler(this.OnReviewModelChanged);
        this.rootElement.Entities.CollectionChanged += this.OnCommentsChanged;
        ReviewAssistantOptions.Instance.LayoutOptions.Changed.AddHandler(this, (e, args) => this.UpdateItems());
    }

    private void OnReviewModelChanged(object sender, EventArgs args)
    {
        this.UpdateItems();
    }

    private void OnCommentsChanged(object sender, NotifyCollectionChangedEventArgs args)
    {
        this.UpdateItems(); 
    }

    /// <summary>
    /// Example: with a shown review model and two entities the list becomes review, separator,
    /// entity, entity, padding. With no entities the padding gives way to the no-comments
    /// adornment, but only while the review model is shown.
    /// </summary>
    private void UpdateItems()
    {
        var reviewModel = this.rootElement.ReviewViewModel;
        if(ReviewAssistantOptions.Instance.LayoutOptions.Layout == LayoutType.ThreeColumns)
            reviewModel = null;

        // Items is changed directly, which raises no per-item notifications, so the Reset at the
        // end is what informs bound views.
        Items.Clear();
        if(reviewModel!=null)
        {
            Items.Add(reviewModel);
            Items.Add(new SeparatorAddornmentViewModel());
        }
        foreach (var entityViewModel in this.rootElement.Entities)
        {
            Items.Add(entityViewModel);
        }

        if (this.rootElement.Entities.Count == 0 && reviewModel != null)
        {
            Items.Add(new NoCommentsAddornmentViewModel());
        }
        else
        {
            Items.Add(new PaddingAddornmentViewModel());
        }

        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }
}
