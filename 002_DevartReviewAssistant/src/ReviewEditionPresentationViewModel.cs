/*
 * Adds a display description for a ReviewEdition on top of ModelPresentationViewModel.
 */
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
    /// <summary>
    /// Представление ViewModel <see cref="ReviewEdition"/> для кеширования вычисляемых параметров ревизии
    /// </summary>
    public class ReviewEditionPresentationViewModel : ModelPresentationViewModel<ReviewEdition>
    {
        public ReviewEditionPresentationViewModel(ReviewEdition reviewEdition)
            : base(reviewEdition)
        {
        }

        public override string Description
        {
            get
            {
                if (Item != null)
                {
                    string it;
                    // Edition 1 gets its own string; a later edition gets a prefix followed by
                    // EditionNo minus one, so edition 3 shows the prefix and "2".
                    if (Item.EditionNo == 1)
                        it = StringResolver.GetString(1489243617);
                    else
                        it = StringResolver.GetString(1489243421) + (Item.EditionNo - 1).ToString();
                    // The same suffix is added in both cases; a null Item gives an empty string.
                    return it + StringResolver.GetString(1489243406);
                }
                else
                {
                    return string.Empty;
                }
            }
        }
    }
}
