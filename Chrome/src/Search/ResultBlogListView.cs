/*
 * Sets up a list view of blog search results with a blank narrow column, a title column and a date
 * column, each with its own width, alignment, sort order and comparer.
 */
using System.Collections.Generic;
using Rennonor.Forms;

namespace Chrome.Search
{
	public class ResultBlogListView : ListViewEx
	{
		public ResultBlogListView()
		{
			ImageListManager = new ImageListManager(SmallImageList);
			ColumnHeaderEx[] columns = {
			    new ColumnHeaderEx("", 18, System.Windows.Forms.HorizontalAlignment.Left, System.Windows.Forms.SortOrder.Ascending, new TextComparer()),
                new ColumnHeaderEx("Title", 300, System.Windows.Forms.HorizontalAlignment.Left, System.Windows.Forms.SortOrder.Descending, new TextComparer()),
                new ColumnHeaderEx("Date", 75, System.Windows.Forms.HorizontalAlignment.Left, System.Windows.Forms.SortOrder.Descending, new DateComparer())
			};
			// Clearing first leaves exactly these three columns, whatever the list held before.
			Columns.Clear();
			Columns.AddRange(columns);
			// This is set only after the columns are added, so it refers to this new set.
			SelectedColumn = 2;
		}
	}
}
