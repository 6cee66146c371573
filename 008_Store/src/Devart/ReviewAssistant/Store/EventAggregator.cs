/*
 * Lazily created single instance that relays navigation requests for reviews, comments and editor
 * positions to subscribers. Each event keeps its own delegate field. Add wraps the handler with
 * WeakParamEventHandler.MakeWeak and passes a callback that removes the wrapped delegate from that
 * field. Remove deletes whatever Unregister returns for the current list and the given handler.
 * The To* methods raise the matching event synchronously, with the aggregator as sender.
 */
using System;
using Devart.Common;
using Devart.ReviewAssistant.Models;


namespace Devart.ReviewAssistant.Store
{
	public class EventAggregator
	{
		public event ParamEventHandler<Review> NavigateToReview
		{
			add { reviewHandler = (ParamEventHandler<Review>)Delegate.Combine(reviewHandler, WeakParamEventHandler.MakeWeak(value, RemReviewHandler)); }
			remove { reviewHandler = (ParamEventHandler<Review>)Delegate.Remove(reviewHandler, WeakParamEventHandler.Unregister(reviewHandler, value)); }
		}

		public event ParamEventHandler<Comment> NavigateToComment
		{
			add { commentHandler = (ParamEventHandler<Comment>)Delegate.Combine(commentHandler, WeakParamEventHandler.MakeWeak(value, RemCommentHandler)); }
			remove { commentHandler = (ParamEventHandler<Comment>)Delegate.Remove(commentHandler, WeakParamEventHandler.Unregister(commentHandler, value)); }
		}

		public event ParamEventHandler<CommentNavigationParams> NavigateToEditor
		{
			// Uses the same weak pattern as the other events, with the removal callback written
			// inline instead of as a named method.
			add { editorHandler = (ParamEventHandler<CommentNavigationParams>)Delegate.Combine(editorHandler, WeakParamEventHandler.MakeWeak(value, (e) => { editorHandler = (ParamEventHandler<CommentNavigationParams>)Delegate.Remove(editorHandler, e); })); }
			remove { editorHandler = (ParamEventHandler<CommentNavigationParams>)Delegate.Remove(editorHandler, WeakParamEventHandler.Unregister(editorHandler, value)); }
		}

		/// <summary>
		/// Private, so Instance is the only way to get an aggregator.
		/// </summary>
		private EventAggregator()
		{
		}

		private void RemReviewHandler(ParamEventHandler<Review> handler)
		{
			reviewHandler = (ParamEventHandler<Review>)Delegate.Remove(reviewHandler, handler);
		}

		private void RemCommentHandler(ParamEventHandler<Comment> handler)
		{
			commentHandler = (ParamEventHandler<Comment>)Delegate.Remove(commentHandler, handler);
		}

		private static EventAggregator instance;
		public static EventAggregator Instance
		{
			get
			{
				if (instance == null)
					instance = new EventAggregator();
				return instance;
			}
		}

		private ParamEventHandler<Review> reviewHandler;
		private ParamEventHandler<Comment> commentHandler;
		private ParamEventHandler<CommentNavigationParams> editorHandler;

		public void ToComment(Comment comment)
		{
			// A null argument throws before any handler runs; with no subscribers the call does
			// nothing.
			if (comment == null) throw new ArgumentNullException("comment");
			if (commentHandler != null)
				commentHandler(this, ParamEventArgs.From(comment));
		}

		public void ToReview(Review review)
		{
			if (review == null) throw new ArgumentNullException("review");
			if (reviewHandler != null)
				reviewHandler(this, ParamEventArgs.From(review));
		}

		public void ToEditor(Guid commentId, string filePath)
		{
			// Unlike the other two methods, no argument is checked here; the id and path are
			// packed into a new CommentNavigationParams.
			if (editorHandler != null)
				editorHandler(this, ParamEventArgs.From(new CommentNavigationParams(commentId, filePath)));
		}
	}
}
