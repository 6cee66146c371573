/*
 * Filter state for the board view. The project filter and filter type live in the global
 * ReviewAssistantOptions. The comment parent comes from an attached ReviewsViewModel, and a change
 * of its selected review raises the change notification. FilterParams takes a snapshot of these
 * values so two states can be compared with Equals.
 */
using System;
using Devart.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
	public class BoardViewFilterOptions : ViewFilterOptions
	{
		public BoardViewFilterOptions()
		{
		}

		public ProjectFilter ProjectFilter
		{
			get
			{
				return ReviewAssistantOptions.Instance.FilterOptions.ProjectFilter;
			}
		}

		public DataFilterType FilterType
		{
			get
			{
				return ReviewAssistantOptions.Instance.FilterOptions.FilterType;
			}
			set
			{
				// Written only when the value differs, so setting the same value causes no store
				// on the global options.
				if (ReviewAssistantOptions.Instance.FilterOptions.FilterType != value)
					ReviewAssistantOptions.Instance.FilterOptions.FilterType = value;
			}
		}

		private ReviewsViewModel _reviewsViewModel;

		public CommentParentId CommentParentId
		{
			get
			{
				if (null != _reviewsViewModel)
					return _reviewsViewModel.CommentParentId;
				// With no view model attached, a default-constructed id is returned and writes are
				// ignored.
				return new CommentParentId();
			}

			set
			{
				if (null != _reviewsViewModel)
					_reviewsViewModel.CommentParentId = value;
			}
		}

		public override bool IsEmpty()
		{
			return IsEmpty(null);
		}

		public bool IsEmpty(CommentParentId parentId)
		{
			if (!base.IsEmpty())
				return false;

			// A null or Unknown parent id is not compared; emptiness then rests on the base
			// filters alone.
			if (parentId == null || parentId.Type == CommentParentType.Unknown)
				return true;

			return parentId.Equals(CommentParentId);
		}

		public override void Reset()
		{
			Reset(null);
		}

		public void SetReviewsViewModel(ReviewsViewModel reviewsViewModel)
		{
			// Detaching from the previous view model avoids duplicate or stale handlers; the new
			// view model must not be null.
			if (null != _reviewsViewModel)
				_reviewsViewModel.SelectedReviewChanged -= ReviewsViewModel_SelectedReviewChanged;
			_reviewsViewModel = reviewsViewModel;
			reviewsViewModel.SelectedReviewChanged += ReviewsViewModel_SelectedReviewChanged;
		}

		public void Reset(CommentParentId parentId)
		{
			// The reset and the parent id assignment run between BeginUpdate and EndUpdate, and
			// EndUpdate runs even if either throws.
			BeginUpdate();
			try
			{
				base.Reset();
				// Example: Reset(null) clears the base filters and leaves the current comment
				// parent as it is.
				if (parentId != null && parentId.Type != CommentParentType.Unknown)
					CommentParentId = parentId;
			}
			finally
			{
				EndUpdate();
			}
		}

		public FilterParams GetCurrentParams()
		{
			return new FilterParams(this);
		}

		private void ReviewsViewModel_SelectedReviewChanged(object sender, ParamEventArgs<ISelectableItemIdentifier> e)
		{
			OnChange();
		}

		public class FilterParams : IEquatable<FilterParams>
		{
			private string _searchText;
			private bool _showCommentsOnlyForCurrentDocument;
			private ProjectFilter _projectFilter;
			private DataFilterType _filterType;
			private CommentParentId _commentParentId;

			/// <summary>
			/// Reads the options once. SearchText and FilterType are copied, while ProjectFilter
			/// and CommentParentId are stored as the references returned at that moment.
			/// </summary>
			public FilterParams(BoardViewFilterOptions options)
			{
				SearchText = options.SearchText;
				SetProjectFilter(options.ProjectFilter);
				FilterType = options.FilterType;
				SetCommentParentId(options.CommentParentId);
			}

			public string SearchText
			{
				get
				{
					return _searchText;
				}
				private set
				{
					_searchText = value;
				}
			}

			public bool ShowCommentsOnlyForCurrentDocument
			{
				get
				{
					return _showCommentsOnlyForCurrentDocument;
				}
			}

			private void SetShowCommentsOnlyForCurrentDocument(bool arg)
			{
				_showCommentsOnlyForCurrentDocument = arg;
			}

			public ProjectFilter ProjectFilter
			{
				get
				{
					return _projectFilter;
				}
			}

			private void SetProjectFilter(ProjectFilter arg)
			{
				_projectFilter = arg;
			}

			public DataFilterType FilterType
			{
				get
				{
					return _filterType;
				}
				private set
				{
					_filterType = value;
				}
			}

			public CommentParentId CommentParentId
			{
				get
				{
					return _commentParentId;
				}
			}

			private void SetCommentParentId(CommentParentId arg)
			{
				_commentParentId = arg;
			}

			public bool Equals(FilterParams other)
			{
				return other != null && SearchText == other.SearchText && ProjectFilter.Equals(ProjectFilter, other.ProjectFilter) && FilterType == other.FilterType && CommentParentId == other.CommentParentId;
			}
		}
	}
}
