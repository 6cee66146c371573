/*
 * Base for view models that wrap one model item, set once in the constructor, and let each
 * subclass supply its Description text.
 */
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant
{
	public abstract class ModelPresentationViewModel<T> where T : ModelBase, IRowInfoItem
	{
		private T _model;

		public abstract string Description { get; }

		protected ModelPresentationViewModel(T item)
		{
			Item = item;
		}

		public T Item
		{
			get { return _model; }
			private set { _model = value; }
		}
	}
}
