/*
 * Holds the review window layout type and three panel sizes. Each size lives in a nested SizeSlot
 * that clamps it to its SizeValues range and calls the owner's OnChange only when the stored value
 * actually changes. Two of the slots also pass every positive new size to a callback, so the
 * matching Last... properties remember the last non-collapsed size. The Last... setters raise no
 * change notification. AssignInternal copies all six values from another instance.
 */
using System;

using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Store
{
	public class LayoutOptions : ModelBase<LayoutOptions>
	{
		public static readonly SizeValues ReviewListHorizontalSizeValues = new SizeValues(150d, 150d, 300d, 200d);
		public static readonly SizeValues ReviewListMixedSizeValues = new SizeValues(150d, 150d, 300d, 150d);
		public static readonly SizeValues ReviewHorizontalSizeValues = new SizeValues(300d, 300d, 500d, 300d);

		private LayoutType layout;
		private SizeSlot horSizeOptions;
		private SizeSlot mixedSizeOptions;
		private SizeSlot horSizeReviewsOptions;
		private double lastHorSize;
		private double lastMixedSize;

		public LayoutOptions()
		{
			layout = LayoutType.OneColumn;

			horSizeOptions = new SizeSlot(this, ReviewListHorizontalSizeValues, (v) =>
			{
				LastReviewListHorizontalSize = v;
			});

			mixedSizeOptions = new SizeSlot(this, ReviewListMixedSizeValues, (v) =>
			{
				LastReviewListMixedSize = v;
			});

			horSizeReviewsOptions = new SizeSlot(this, ReviewHorizontalSizeValues);

			// The SizeSlot constructor starts at the default without invoking its callback, so the
			// last sizes are seeded here by hand.
			LastReviewListHorizontalSize = ReviewListHorizontalSizeValues.DefaultValue;
			LastReviewListMixedSize = ReviewListMixedSizeValues.DefaultValue;
		}

		public LayoutType Layout
		{
			get { return layout; }
			set
			{
				if (layout != value)
				{
					layout = value;
					OnChange();
				}
			}
		}

		public double ReviewListHorizontalSize
		{
			get { return horSizeOptions.GetValue(); }
			set { horSizeOptions.SetValue(value); }
		}

		public double LastReviewListHorizontalSize
		{
			get { return lastHorSize; }
			set { lastHorSize = value; }
		}

		public double ReviewListMixedSize
		{
			get { return mixedSizeOptions.GetValue(); }
			set { mixedSizeOptions.SetValue(value); }
		}

		public double LastReviewListMixedSize
		{
			get { return lastMixedSize; }
			set { lastMixedSize = value; }
		}

		public double ReviewHorizontalSize
		{
			get { return horSizeReviewsOptions.GetValue(); }
			set { horSizeReviewsOptions.SetValue(value); }
		}

		/// <summary>
		/// Sizes are copied before the Last... values because each size setter can overwrite a
		/// Last... value through its callback. Copying the Last... values afterwards keeps the
		/// source's own ones.
		/// </summary>
		protected override void AssignInternal(LayoutOptions obj)
		{
			Layout = obj.Layout;
			ReviewListHorizontalSize = obj.ReviewListHorizontalSize;
			ReviewListMixedSize = obj.ReviewListMixedSize;
			ReviewHorizontalSize = obj.ReviewHorizontalSize;
			LastReviewListHorizontalSize = obj.LastReviewListHorizontalSize;
			LastReviewListMixedSize = obj.LastReviewListMixedSize;
		}

		private sealed class SizeSlot
		{
			private readonly LayoutOptions owner;
			private readonly SizeValues values;
			private readonly Action<double> onChangeAction;
			private double value;

			public SizeSlot(LayoutOptions owner, SizeValues values)
				: this(owner, values, null)
			{
			}

			public SizeSlot(LayoutOptions owner, SizeValues values, Action<double> onChange)
			{
				this.owner = owner;
				this.values = values;
				this.onChangeAction = onChange;
				this.value = values.DefaultValue;
			}

			public double GetValue()
			{
				return this.value;
			}

			public void SetValue(double value)
			{
				// Clamps into the range CollapsedValue to MaxValue. For example, with
				// CollapsedValue 0 and MaxValue 300, 500 becomes 300 and -10 becomes 0.
				value = Math.Min(values.MaxValue, Math.Max(value, values.CollapsedValue));

				if (this.value != value)
				{
					this.value = value;

					// A non-positive result, such as a size collapsed to zero, is stored but not
					// passed to the callback, so the last size stays at the previous open size.
					if (value > 0 && onChangeAction != null)
						onChangeAction(value);

					owner.OnChange();
				}
			}
		}
	}
}
