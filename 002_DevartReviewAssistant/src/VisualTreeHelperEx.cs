/*
 * Searches the WPF element tree, upward for the nearest matching ancestor or downward for the
 * first matching descendant. The public methods only build a predicate from a type, a Tag string
 * or a caller's condition, then cast the result back to the requested type. Two private helpers do
 * the walking. Upward walks use GetParentElement, which also climbs through content elements that
 * are not visuals, while downward walks follow visual children only. Every search returns null for
 * a null start or when nothing matches, and the start element itself is never tested.
 */
using System.Windows;
using System.Windows.Media;
using System;

namespace Devart.ReviewAssistant
{
	internal static partial class VisualTreeHelperEx
	{
		/// <summary>
		/// Возвращает первый элемент указанного типа, находящийся в дереве элементов над указанным элементом
		/// </summary>
		/// <param name="obj">Элемент получатель начала поиска</param>
		/// <returns>Элемент найденный во время поиска или null если не найден</returns>
		public static TElement FindAncestorOfType<TElement>(DependencyObject obj) where TElement : DependencyObject
		{
			return FindBackAncestor(obj, (findedObj) => findedObj is TElement) as TElement;
		}	
		
		/// <summary>
		/// Возвращает первый элемент указанного типа с указанным условием, находящийся в дереве элементов над указанным элементом
		/// </summary>
		/// <param name="obj">Элемент получатель начала поиска</param>
		/// <param name="findCondition">Условие поиска</param>
		/// <returns>Элемент найденный во время поиска или null если не найден</returns>
		public static TElement FindAncestorByPredicate<TElement>(DependencyObject obj, Func<TElement, bool> findCondition) where TElement: DependencyObject
		{
			// The condition is checked at once, so a null one fails here instead of on the first
			// ancestor visited.
			if (findCondition == null)
				throw new ArgumentNullException("findCondition");

			// The type test runs before the cast, so the caller's condition only ever sees
			// TElement instances.
			return FindBackAncestor(obj, findedObj => findedObj is TElement && findCondition((TElement)findedObj)) as TElement;
		}	
		
		/// <summary>
		/// Возвращает первый элемент указанного типа, находящийся в визуальном дереве, чей тэг совпадает с указанным именем
		/// </summary>
		/// <param name="obj">Элемент получатель по которому будет проходить поиск</param>
		/// <param name="tagName">Имя тэга искомого элемента</param>
		/// <returns>Элемент найденный во время поиска или null если не найден</returns>
		public static TElement FindDescendantByTag<TElement>(DependencyObject obj, string tagName) where TElement : FrameworkElement
		{
			if (tagName == null)
				throw new ArgumentNullException("tagName");
		
			// Tags are compared through ToString with ordinal string equality, so an integer Tag
			// of 5 matches tagName "5", and an element with a null Tag never matches.
			return FindElementWithCondition(obj, findedObj =>
			                                     {
			                                     	var element = findedObj as TElement;
			                                     	return element != null && element.Tag != null &&
			                                     	       element.Tag.ToString() == tagName;
			                                     }) as TElement;
		}

		/// <summary>
		/// Возвращает первый элемент указанного типа с указанным условием, находящийся в визуальном дереве
		/// </summary>
		/// <param name="obj">Элемент получатель по которому будет проходить поиск</param>
		/// <param name="findCondition">Условие поиска</param>
		/// <returns>Элемент найденный во время поиска или null если не найден</returns>
		public static TElement FindDescendantByPredicate<TElement>(DependencyObject obj, Func<TElement, bool> findCondition) where TElement : DependencyObject
		{
            if (findCondition == null)
                throw new ArgumentNullException("findCondition");

            return FindElementWithCondition(obj, findedObj => findedObj is TElement && findCondition((TElement)findedObj)) as TElement;
		}

        /// <summary>
        /// Возвращает первый элемент указанного типа, находящийся в визуальном дереве под указанным элементом
        /// </summary>
        /// <param name="obj">Элемент получатель по которому будет проходить поиск</param>
        /// <returns>Элемент найденный во время поиска или null если не найден</returns>
        public static TElement FindDescendantOfType<TElement>(DependencyObject obj) where TElement : DependencyObject
        {
            return FindElementWithCondition(obj, (findedObj) => findedObj is TElement) as TElement;
        } 

		/// <summary>
		/// Возвращает родительский элемент над указанным в дереве элементов
		/// </summary>
		/// <param name="obj">Элемент получатель</param>
		/// <returns>Родительский элемент</returns>
		public static DependencyObject GetParentElement(DependencyObject obj)
		{
			// Null in gives null out, which is also what ends the ancestor loop in
			// FindBackAncestor at the root.
			if (obj == null)
			{
				return null;
			}

			// ContentElements are neither Visual nor Visual3D, which VisualTreeHelper.GetParent
			// requires. For them the content parent is tried first, then the logical parent of a
			// FrameworkContentElement, and otherwise the result is null.
			var contentElement = obj as ContentElement;
			if (contentElement != null)
			{
				DependencyObject parent = System.Windows.ContentOperations.GetParent(contentElement);
				if (parent != null)
				{
					return parent;
				}

				var fce = contentElement as FrameworkContentElement;
				return fce != null ? fce.Parent : null;
			}

			return VisualTreeHelper.GetParent(obj);
		}

		/// <summary>
		/// Depth-first pre-order search: each child is tested before its own subtree, and a child's
		/// whole subtree is searched before the next sibling. Example: for a root with children A,
		/// which contains A1, and B, the order is A, A1, B, so a match in A1 wins over one in B.
		/// </summary>
		static DependencyObject FindElementWithCondition(DependencyObject obj, Func<DependencyObject, bool> findCondition)
		{
			if (obj != null)
			{
				int count = VisualTreeHelper.GetChildrenCount(obj);
				
				for (int i = 0; i < count; i++)
				{
					DependencyObject ancestor = VisualTreeHelper.GetChild(obj, i);

					if (findCondition(ancestor))
					{
						return ancestor;
					}

					DependencyObject elementInChild = FindElementWithCondition(ancestor, findCondition);

					if (elementInChild != null)
						return elementInChild;
				}
				
				return null;
			}
			
			return null;
		}

		/// <summary>
		/// Starts from the parent, not from obj, and returns the first match going up, so among
		/// nested matches the innermost one wins.
		/// </summary>
		static DependencyObject FindBackAncestor(DependencyObject obj, Func<DependencyObject, bool> findCondition)
		{
			if (obj != null)
			{
				for(DependencyObject ancestor = GetParentElement(obj); ancestor != null; ancestor = GetParentElement(ancestor))
				{
					if (findCondition(ancestor))
					{
						return ancestor;
					}
				}

				return null;
			}
		
			return null;
		}
    }
}
