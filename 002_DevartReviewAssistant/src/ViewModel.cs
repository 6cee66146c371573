/*
 * Wraps a non-null model. Whenever the model's Changed event fires, it raises PropertyChanged with
 * a null name, which bindings treat as a change to every property.
 */
using System;

namespace Devart.ReviewAssistant
{
	public class ViewModel<TModel> : ViewModelBase where TModel : Models.ModelBase
	{
		private readonly TModel modelValue;

		public ViewModel(TModel model)
		{
			if (model == null)
			{
				throw new ArgumentNullException("model");
			}

			this.modelValue = model;
			model.Changed.AddHandler(this, OnModelChanged);
		}

		public TModel Model
		{
			get
			{
				return modelValue;
			}
		}

		protected void UpdateAllProperties()
		{
			OnPropertyChanged(null);
		}

		void OnModelChanged(object sender, EventArgs args)
		{
			UpdateAllProperties();
		}
	}
}
