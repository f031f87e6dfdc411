/*
 * A list view column header that also carries a sort order and a comparer, for code that sorts
 * items by column. The defaults are SortOrder.None and a TextComparer, and the full constructor
 * sets text, alignment, width, order and comparer in one call.
 */
using System.Windows.Forms;

namespace Rennonor.Forms
{
  /// <summary>
  /// This is an extension for ColumnHeader, but handles a comparer and sortorder
  /// </summary>
  public class ColumnHeaderEx : ColumnHeader
  {
    public ColumnHeaderEx() {}

    public ColumnHeaderEx(string text, int width, HorizontalAlignment textalign, SortOrder order, IListViewComparer comparer)
    {
      this.Text = text;
      this.TextAlign = textalign;
      this.Width = width;
      this.SortOrder = order;
      this.Comparer = comparer;
    }

    #region SortOrder

    private SortOrder m_SortOrder = SortOrder.None;
    public SortOrder SortOrder
    {
      get {return m_SortOrder;}
      set {m_SortOrder = value;}
    }
    #endregion

    #region Comparer

    /// <summary>
    /// Each header gets its own TextComparer until Comparer is assigned.
    /// </summary>
    IListViewComparer m_Comparer = new TextComparer();
    public IListViewComparer Comparer
    {
      get {return m_Comparer;}
      set {m_Comparer = value;}
    }

    #endregion
  }
}
