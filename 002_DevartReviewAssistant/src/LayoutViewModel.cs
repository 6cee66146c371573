/*
 * Decides which of the review list, the current-review panel and the comment list are visible, and
 * what sizes three splitters get. It works from the shared layout options and from the current
 * filter's comment parent. UpdateLayout recomputes all of this inside BeginUpdate/EndUpdate; it
 * runs on construction and whenever the layout or filter options raise Changed. In one-column mode
 * a private flag switches the view between the list and the review details. Each splitter size
 * lives in a LayoutSizeBinding, which snaps user input and writes it into the options through a
 * callback; UpdateLayout later syncs it back from the options.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
	public class LayoutViewModel : ViewModelBase
	{
		/// <summary>
		/// Owning board; supplies the reviews and comments view models and the HasAccess value that
		/// this class forwards.
		/// </summary>
		private readonly BoardViewModel _parent;

		private readonly LayoutSizeBinding _reviewListHorizontalSize;
		private readonly LayoutSizeBinding _reviewListMixedSize;
		private readonly LayoutSizeBinding _reviewHorizontalSize;

		private ICommand _showReviewListCommand;

		private bool _isReviewListVisible;
		private bool _isCommentListVisible;
		private bool _isCurrentReviewVisible;
		/// <summary>
		/// Only meaningful in OneColumn layout: true shows review details and comments instead of
		/// the list. UpdateLayout clears it for the multi-column layouts.
		/// </summary>
		private bool _isReviewDetailsActive;

		private LayoutType _layout;

		/// <summary>
		/// Backing delegate for CurrentReviewVisibleChanged; the IsCurrentReviewVisible setter
		/// raises it after its own property-change notification.
		/// </summary>
		private EventHandler CurrentReviewVisibleChangedInternal;

		public LayoutViewModel(BoardViewModel boardViewModel)
		{
			_parent = boardViewModel;
			boardViewModel.PropertyChanged += OnBoardPropertyChanged;

			_reviewListHorizontalSize = new LayoutSizeBinding(this, DataModelNames.ReviewListHorizontalSizeName, LayoutOptions.ReviewListHorizontalSizeValues,
				size => GetLayoutOptions().ReviewListHorizontalSize = size);
			_reviewListMixedSize = new LayoutSizeBinding(this, DataModelNames.ReviewListMixedSizeName, LayoutOptions.ReviewListMixedSizeValues,
				size => GetLayoutOptions().ReviewListMixedSize = size);
			_reviewHorizontalSize = new LayoutSizeBinding(this, DataModelNames.ReviewHorizontalSizeName, LayoutOptions.ReviewHorizontalSizeValues,
				size => GetLayoutOptions().ReviewHorizontalSize = size);

			// Runs after the three bindings exist, because UpdateLayout syncs their sizes from the
			// options.
			UpdateLayout();

			// Both handlers are registered with this instance and removed again in Dispose.
			ReviewAssistantOptions.Instance.LayoutOptions.Changed.AddHandler(this, LayoutOptionsChanged);
			ViewOptions.Instance.FilterOptions.Changed.AddHandler(this, FilterOptionsChanged);
		}

		public event EventHandler CurrentReviewVisibleChanged
		{
			add { CurrentReviewVisibleChangedInternal += value; }
			remove { CurrentReviewVisibleChangedInternal -= value; }
		}

		public LayoutType Layout
		{
			get { return _layout; }
			private set
			{
				if (_layout == value) return;
				_layout = value;
				OnPropertyChanged(DataModelNames.LayoutName);
			}
		}

		public bool IsReviewListVisible
		{
			get { return _isReviewListVisible; }
			set
			{
				if (_isReviewListVisible == value) return;
				_isReviewListVisible = value;
				OnPropertyChanged();
			}
		}

		public bool IsCommentListVisible
		{
			get { return _isCommentListVisible; }
			set
			{
				if (_isCommentListVisible == value) return;
				_isCommentListVisible = value;
				OnPropertyChanged();
			}
		}

		public string DistinctiveProjectName
		{
			get
			{
				var commentParent = _parent.ReviewsViewModel.Review;
				// Returns an empty string unless the selected review's id is of the Project
				// comment-parent type.
				if (commentParent.Id.Type != CommentParentType.Project) return String.Empty;
				return commentParent.DistinctiveProjectName;
			}
		}

		public bool IsCurrentReviewVisible
		{
			get { return _isCurrentReviewVisible; }
			set
			{
				if (_isCurrentReviewVisible == value) return;
				_isCurrentReviewVisible = value;
				OnPropertyChanged();
				// Copied to a local so the null check and the call use the same delegate; the
				// sender is this and the event args are null.
				var eventHandler = CurrentReviewVisibleChangedInternal;
				if (eventHandler != null) eventHandler(this, null);
			}
		}

		public double ReviewListHorizontalSize
		{
			get { return _reviewListHorizontalSize.GetSize(); }
			set { _reviewListHorizontalSize.SetSize(value); }
		}

		public double ReviewListMixedSize
		{
			get { return _reviewListMixedSize.GetSize(); }
			set { _reviewListMixedSize.SetSize(value); }
		}

		public double ReviewHorizontalSize
		{
			// Reads -1 while the current review is hidden, and writes are ignored then, so the
			// hidden panel's size is neither reported nor saved.
			get { return IsCurrentReviewVisible ? _reviewHorizontalSize.GetSize() : -1; }
			set
			{
				if (IsCurrentReviewVisible) _reviewHorizontalSize.SetSize(value);
			}
		}

		public bool HasAccess
		{
			get { return _parent.HasAccess; }
		}

		public ICommand ShowReviewListCommand
		{
			get
			{
				return _showReviewListCommand ?? (_showReviewListCommand = new DelegateCommand(() => SwitchToReviewList()));
			}
		}

		private LayoutOptions GetLayoutOptions()
		{
			return ReviewAssistantOptions.Instance.LayoutOptions;
		}

		public void SwitchToReviewDetails()
		{
			// Does nothing outside OneColumn layout or when details are already shown.
			if (GetLayoutOptions().Layout != LayoutType.OneColumn || _isReviewDetailsActive) return;
			_isReviewDetailsActive = true;
			UpdateLayout();
		}

		public void SwitchToReviewList()
		{
			if (GetLayoutOptions().Layout != LayoutType.OneColumn || !_isReviewDetailsActive) return;
			var reviewsViewModel = _parent.ReviewsViewModel;
			// With no reviews view model, or when CheckChanges returns false, the details stay
			// open.
			if (reviewsViewModel == null || !reviewsViewModel.CheckChanges()) return;
			_isReviewDetailsActive = false;
			UpdateLayout();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			ReviewAssistantOptions.Instance.LayoutOptions.Changed.RemoveHandler(this, LayoutOptionsChanged);
			ViewOptions.Instance.FilterOptions.Changed.RemoveHandler(this, FilterOptionsChanged);
		}

		private void UpdateLayout()
		{
			// The finally block makes sure EndUpdate runs even if one of the updates below throws.
			BeginUpdate();
			try
			{
				// The current-review panel can be shown only when the filter's comment parent is a
				// review.
				var isCommentParentReview = ViewOptions.Instance.FilterOptions.CommentParentId.Type == CommentParentType.Review;

				var layoutOptions = GetLayoutOptions();
				var layout = Layout = layoutOptions.Layout;
				switch (layout)
				{
					case LayoutType.OneColumn:
						// OneColumn shows either the list or the details. With the flag false only
						// the list shows; with it true the comments show, plus the current review
						// when the parent is a review.
						IsReviewListVisible = !_isReviewDetailsActive;
						IsCurrentReviewVisible = isCommentParentReview && _isReviewDetailsActive;
						// Runs after IsCurrentReviewVisible is set, because UpdateExpansion reads
						// that value.
						UpdateExpansion();
						IsCommentListVisible = _isReviewDetailsActive;
						break;
					case LayoutType.TwoColumns:
					case LayoutType.ThreeColumns:
						// Clearing the flag means a later switch back to OneColumn opens on the
						// list.
						_isReviewDetailsActive = false;
						IsReviewListVisible = true;
						IsCurrentReviewVisible = isCommentParentReview;
						IsCommentListVisible = true;
						UpdateExpansion();
						break;
				}

				// Pulls the saved sizes back from the options. SyncSize raises a change only when
				// its stored value differs, so values just written by SetSize come back without
				// extra notifications.
				_reviewListHorizontalSize.SyncSize(layoutOptions.ReviewListHorizontalSize);
				_reviewListMixedSize.SyncSize(layoutOptions.ReviewListMixedSize);
				// The review splitter is synced only while its panel is visible, in line with
				// ReviewHorizontalSize reading -1 otherwise.
				if (IsCurrentReviewVisible)
				{
					_reviewHorizontalSize.SyncSize(layoutOptions.ReviewHorizontalSize);
				}
			}
			finally
			{
				EndUpdate();
			}
		}

		private void UpdateExpansion()
		{
			if (_parent.CommentsViewModel != null)
			{
				var reviewViewModel = _parent.CommentsViewModel.ReviewViewModel;
				// Showing the current-review panel on an expanded review marks that review as
				// read.
				if (reviewViewModel != null && _isCurrentReviewVisible && reviewViewModel.IsExpanded)
					reviewViewModel.IsRead = true;
			}
		}

		private void LayoutOptionsChanged(object sender, EventArgs e)
		{
			UpdateLayout();
		}

		private void FilterOptionsChanged(object sender, EventArgs e)
		{
			UpdateLayout();
		}

		private void OnBoardPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Forwards only the board's HasAccess change, since HasAccess is read straight from
			// the board.
			if (e.PropertyName == DataModelNames.HasAccessName)
				OnPropertyChanged(DataModelNames.HasAccessName);
		}

		/// <summary>
		/// Класс, описывающий размер компонента при раскладке в два столбца
		/// </summary>
		private sealed class LayoutSizeBinding
		{
			private readonly LayoutViewModel _viewModel;
			private readonly string _propertyName;
			private readonly SizeValues _sizeValues;
			private readonly double _neighborhood;
			private readonly Action<double> _saveSizeAction;
			private double _size;

			public LayoutSizeBinding(LayoutViewModel viewModel, string propertyName, SizeValues sizeValues, Action<double> saveSizeAction)
			{
				_viewModel = viewModel;
				_propertyName = propertyName;
				_sizeValues = sizeValues;
				// Midpoint between the collapsed and minimum sizes; with collapsed 0 and minimum
				// 200, say, it is 100.
				_neighborhood = sizeValues.CollapsedValue + (sizeValues.MinValue - sizeValues.CollapsedValue) / 2;
				_saveSizeAction = saveSizeAction;
				// Starts at the default; the owner's first UpdateLayout replaces it with the saved
				// value via SyncSize.
				_size = sizeValues.DefaultValue;
			}

			public double GetSize()
			{
				return _size;
			}

			/// <summary>
			/// Snaps the request: below the neighborhood it collapses, and from the neighborhood up
			/// to the minimum it jumps to the minimum. Any other value is clamped between collapsed
			/// and maximum. With collapsed 0, minimum 200 and midpoint 100, a request of 80 becomes
			/// 0, 150 becomes 200 and 300 stays 300.
			/// </summary>
			public void SetSize(double value)
			{
				if (_size == value) return;
				_size = value;
				value = Math.Min(_sizeValues.MaxValue, Math.Max(value, _sizeValues.CollapsedValue));
				if (_size < _neighborhood)
				{
					value = _sizeValues.CollapsedValue;
				}
				else if (_size >= _neighborhood && _size < _sizeValues.MinValue)
				{
					value = _sizeValues.MinValue;
				}
				// _size still holds the raw request here, so a notification is raised only when
				// snapping or clamping altered it and the view must pick up the corrected value.
				// In the 300 case nothing is raised.
				bool isChanged = _size != value;
				_size = value;
				// The snapped value is handed to the options on every accepted change, even when
				// it equals the request.
				if (_saveSizeAction != null) _saveSizeAction(value);
				if (isChanged) _viewModel.OnPropertyChanged(_propertyName);
			}

			/// <summary>
			/// Applies a value from the options as it is, without snapping or saving, so it does
			/// not write back into the options.
			/// </summary>
			public void SyncSize(double size)
			{
				if (_size == size) return;
				_size = size;
				_viewModel.OnPropertyChanged(_propertyName);
			}
		}
	}
}
