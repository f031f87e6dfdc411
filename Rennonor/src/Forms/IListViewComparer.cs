namespace Rennonor.Forms
{
	/// <summary>
	/// Orders two cell texts of a ListViewEx column, ascending; ListViewEx negates the result for a
	/// descending sort.
	/// </summary>
	public interface IListViewComparer
	{
		int OnCompare(string x, string y);
	}
}
