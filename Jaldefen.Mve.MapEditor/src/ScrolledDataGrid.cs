/*
 * A DataGrid that can jump to a row by feeding the grid's own vertical-scroll handler a synthetic
 * scroll event.
 */
namespace Jaldefen.Mve.MapEditor
{
using System.Windows.Forms;

	/// <summary>
	/// DataGrid that can be scrolled to a given row.
	/// </summary>
	public class ScrolledDataGrid : DataGrid
	{
		/// <summary>
		/// Constructor for ScrolledDataGrid.
		/// </summary>
		public ScrolledDataGrid()
		{
		}

    /// <summary>
    /// Scroll dataGrid to specific rows
    /// </summary>
    /// <param name="rowNumber"><p>Number of row to scroll to</p></param>
    public void ScrollTo(int rowNumber)
    {
      if (DataSource != null)
      {
        // The row number is passed as the new scroll value of a LargeIncrement event. Nothing
        // happens while there is no data source.
        GridVScrolled(this, new ScrollEventArgs(ScrollEventType.LargeIncrement, rowNumber));
      }
    }

	}
}
