/*
 * Holds the board filter options and offers a shared instance through Instance, which creates it
 * on first access. The public constructor also allows separate instances, each with its own filter
 * options. Each instance creates its options object once and never replaces it.
 */
using System.Diagnostics.CodeAnalysis;

namespace Devart.ReviewAssistant
{
    public class ViewOptions
    {
        private static ViewOptions viewOptions;
        private BoardViewFilterOptions viewFilterOptions;

        public ViewOptions()
        {
            viewFilterOptions = new BoardViewFilterOptions();
        }

        public static ViewOptions Instance
        {
            get
            {
                if (viewOptions == null)
                {
                    viewOptions = new ViewOptions();
                }

                return viewOptions;
            }
        }

        public BoardViewFilterOptions FilterOptions
        {
            get { return viewFilterOptions; }
        }
    }
}
