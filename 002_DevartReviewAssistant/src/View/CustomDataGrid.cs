/*
 * DataGrid that exposes batched selection updates and ignores the Return key.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Devart.ReviewAssistant.View
{
  public class CustomDataGrid : DataGrid
  {
    public CustomDataGrid()
    {
    }

    /// <summary>
    /// Pair with EndSelectionUpdate so selection changes made between the two calls are applied as
    /// one batch.
    /// </summary>
    public void BeginSelectionUpdate()
    {
      this.BeginUpdateSelectedItems();
    }

    public void EndSelectionUpdate()
    {
      this.EndUpdateSelectedItems();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      // Return never reaches the base DataGrid key handling.
      if (e.Key == Key.Return) return;
      base.OnKeyDown(e);
    }
  }
}
