/*
 * A plain List of ChangeItem with no added behavior.
 */
using System.Collections.Generic;

namespace Devart.ReviewAssistant.Store
{
    public class ChangeItemCollection : List<ChangeItem>
    {
        public ChangeItemCollection()
        {
        }
    }
}
