/*
 * VisualTreeHelperEx members under the names its callers use (CancelManager, FocusRestorer and the
 * View controls), written from those calls on top of the searches in VisualTreeHelperEx.cs:
 * parents and ancestors go upward through GetParentElement, children and descendants downward
 * through the visual tree. cse is the name one caller (ChooseRevisionsDialog) uses for the
 * first descendant of a type. GetDescendantByType, GetDescendent and GetAncestor are the extension
 * forms the View controls call (LinkButton, ReviewParticipantBaseControl).
 */
using System;
using System.Windows;

namespace Devart.ReviewAssistant
{
	internal static partial class VisualTreeHelperEx
	{
		public static DependencyObject GetParent(DependencyObject obj)
		{
			return GetParentElement(obj);
		}

		public static DependencyObject GetVisualOrLogicalParent(DependencyObject obj)
		{
			return GetParentElement(obj);
		}

		public static TElement GetParentOfType<TElement>(DependencyObject obj, Func<TElement, bool> findCondition) where TElement : DependencyObject
		{
			return FindAncestorByPredicate(obj, findCondition);
		}

		public static TElement FindAncestor<TElement>(DependencyObject obj) where TElement : DependencyObject
		{
			return FindAncestorOfType<TElement>(obj);
		}

		public static TElement GetVisualParent<TElement>(DependencyObject obj) where TElement : DependencyObject
		{
			return FindAncestorOfType<TElement>(obj);
		}

		public static TElement FindDescendant<TElement>(DependencyObject obj) where TElement : DependencyObject
		{
			return FindDescendantOfType<TElement>(obj);
		}

		public static TElement FindChild<TElement>(DependencyObject obj) where TElement : DependencyObject
		{
			return FindDescendantOfType<TElement>(obj);
		}

		public static TElement GetVisualChild<TElement>(DependencyObject obj) where TElement : DependencyObject
		{
			return FindDescendantOfType<TElement>(obj);
		}

		public static TElement cse<TElement>(DependencyObject obj) where TElement : DependencyObject
		{
			return FindDescendantOfType<TElement>(obj);
		}

		public static TElement GetChildOfType<TElement>(DependencyObject obj, Func<TElement, bool> findCondition) where TElement : DependencyObject
		{
			return FindDescendantByPredicate(obj, findCondition);
		}

		public static TElement GetDescendantByType<TElement>(this DependencyObject obj) where TElement : DependencyObject
		{
			return FindDescendantOfType<TElement>(obj);
		}

		public static TElement GetDescendent<TElement>(this DependencyObject obj) where TElement : DependencyObject
		{
			return FindDescendantOfType<TElement>(obj);
		}

		public static TElement GetDescendent<TElement>(this DependencyObject obj, Func<TElement, bool> findCondition) where TElement : DependencyObject
		{
			return FindDescendantByPredicate(obj, findCondition);
		}

		public static TElement GetAncestor<TElement>(this DependencyObject obj) where TElement : DependencyObject
		{
			return FindAncestorOfType<TElement>(obj);
		}
	}
}
