/*
 * ListView subclass that sorts rows by a clicked column and marks that column's header with an
 * arrow. It can also stretch one column to fill the spare width, and can hold off background
 * erasing. A column click either changes SelectedColumn, whose setter redraws the header arrows
 * and sorts, or flips Sorting on the current column. Sort calls the nested comparer, which reads
 * SelectedColumn and Sorting each time it compares. The constructor draws the two arrow bitmaps
 * and keeps their image indices for ShowHeaderIcon. Resizing re-runs the column stretch.
 */
namespace Rennonor.Forms {
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.ComponentModel;
	using Rennonor.Win32;
	using System.Collections;

	/// <summary>
	/// build on top of ListView
	/// </summary>
	public class ListViewEx : ListView {
		/// <summary>
		/// Picks which triangle GetArrowBitmap draws.
		/// </summary>
		enum ArrowType {
			Ascending,
			Descending
		}

		public ImageListManager ImageListManager;

		/// <summary>
		/// Index of the ascending arrow in SmallImageList, set in the constructor; ShowHeaderIcon
		/// passes it as the header item's image.
		/// </summary>
		private int m_AscendingIndex;
		private int m_DescendingIndex;
		private int m_SpringColumn = -1;
		private int m_SuppressEraseBackground;
		/// <summary>
		/// Cached vertical scroll bar width; 0 until DoSpringyColumn first measures it.
		/// </summary>
		private int m_VScrollBarWidth;

		#region public int SpringColumn { ... }
		[Category("Appearance"), Description("Says which column to make springy.  -1 for no springy column."), DefaultValue(-1)]
		public int SpringColumn {
			get { return m_SpringColumn; }
			set {
				m_SpringColumn = value;
				// An out-of-range value is still stored; nothing is resized until it fits the
				// Columns collection.
				if ((m_SpringColumn >= 0) && (m_SpringColumn < this.Columns.Count))
					DoSpringyColumn();
			}
		}
		#endregion
		#region public Color SelectedColumnColor { ... }
		private Color m_SelectedColumnColor = Color.WhiteSmoke;
		[Category("Appearance"), Description("Color of the selected column"), DefaultValue(typeof(Color), "Color.WhiteSmoke")]
		public Color SelectedColumnColor {
			get { return m_SelectedColumnColor; }
			set { m_SelectedColumnColor = value; }
		}
		#endregion
		#region public Color InactiveRowColor { ... }
		private Color m_InactiveRowColor = Color.LightGray;
		[DefaultValue(typeof(Color), "Color.LightGray"), Description("Background color of selected items when they don't have the focus.")]
		[Category("Appearance")]
		public Color InactiveRowColor {
			get { return m_InactiveRowColor; }
			set { m_InactiveRowColor = value; }
		}
		#endregion
		#region public bool EnsureSelectedVisible { ... }
		bool m_EnsureSelectedVisible = true;
		[Category("Behavior"), Description("Automatically keep the first selected item visible."), DefaultValue(true)]
		public bool EnsureSelectedVisible {
			get { return m_EnsureSelectedVisible; }
			set {
				m_EnsureSelectedVisible = value;
				// Applies the new setting at once to the current selection.
				SetSelectedVisible();
			}
		}
		#endregion
		private int m_SelectedColumn = -1;
		#region public int SelectedColumn { ... }
		/// <summary>
		/// column on which sorting is done, -1 for none
		/// </summary>
		[Category("Behavior"), Description("The column on which sorting takes place or -1 for none"), DefaultValue(-1)]
		public int SelectedColumn {
			get { return m_SelectedColumn; }
			set {
				// Clears the arrow from the previous column first; ShowHeaderIcon ignores -1 and
				// other out-of-range indices.
				ShowHeaderIcon(m_SelectedColumn, SortOrder.None); // restore old column
				// Must be stored before Sort runs, because the comparer reads SelectedColumn on
				// every comparison.
				m_SelectedColumn = value;
				BeginUpdate();
				if ((m_SelectedColumn > -1) && (m_SelectedColumn < Columns.Count)) {
					// A ColumnHeaderEx supplies its own sort direction; a plain ColumnHeader keeps
					// the current Sorting.
					if (Columns[m_SelectedColumn] is ColumnHeaderEx)
						Sorting = ((ColumnHeaderEx) Columns[m_SelectedColumn]).SortOrder;
					ShowHeaderIcon(m_SelectedColumn, Sorting);
					this.Sort();
				}
				UpdateColors();
				EndUpdate();
			} // set
		}
		#endregion
		#region OnResize
		protected override void OnResize(EventArgs e) {
			base.OnResize(e);
			DoSpringyColumn();
		}
		#endregion
		#region OnColumnClick
		protected override void OnColumnClick(ColumnClickEventArgs e) {
			base.OnColumnClick(e);
			// A different column goes through the SelectedColumn setter; clicking the current
			// column again only reverses direction. Descending becomes Ascending, and any other
			// value, None included, becomes Ascending.
			if (e.Column != SelectedColumn)
				SelectedColumn = e.Column;
			else {
				Sorting = (Sorting == SortOrder.Ascending) ? SortOrder.Descending : SortOrder.Ascending;
				ShowHeaderIcon(e.Column, Sorting);
			}
			// Rows may have moved, so the selection is scrolled back into view.
			SetSelectedVisible();
		}
		#endregion
		#region OnGotFocus
		protected override void OnGotFocus(EventArgs e) {
			base.OnGotFocus(e);
			UpdateColors();
		}
		#endregion
		#region OnLostFocus
		protected override void OnLostFocus(EventArgs e) {
			base.OnLostFocus(e);
			UpdateColors();
		}
		#endregion
		#region OnSelectedIndexChanged
		protected override void OnSelectedIndexChanged(EventArgs e) {
			base.OnSelectedIndexChanged(e);
			UpdateColors();
		}
		#endregion
		#region ListViewItemComparer
		private class ListViewItemComparer : IComparer {
			private ListViewEx listView;
			public ListViewItemComparer(ListViewEx listView) {
				this.listView = listView;
			}
			public int Compare(object x, object y) {
				// With no valid sort column every pair compares equal (0).
				if ((listView.SelectedColumn < 0) || (listView.SelectedColumn >= listView.Columns.Count))
					return 0;

				ColumnHeaderEx columnHeader = listView.Columns[listView.SelectedColumn] as ColumnHeaderEx;
				// A column's own comparer wins; otherwise the shared defaultComparer is used.
				IListViewComparer comparer = ((columnHeader != null) && (columnHeader.Comparer != null)) ? columnHeader.Comparer : listView.defaultComparer;

				ListViewItem xlvi = x as ListViewItem;
				ListViewItem ylvi = y as ListViewItem;

				string xs = string.Empty;
				string ys = string.Empty;
				// An item with no subitem at this index sorts as an empty string.
				if ((xlvi != null) && (listView.SelectedColumn < xlvi.SubItems.Count) && (xlvi.SubItems[listView.SelectedColumn] != null))
					xs = xlvi.SubItems[listView.SelectedColumn].Text;
				if ((ylvi != null) && (listView.SelectedColumn < ylvi.SubItems.Count) && (ylvi.SubItems[listView.SelectedColumn] != null))
					ys = ylvi.SubItems[listView.SelectedColumn].Text;

				int result = comparer.OnCompare(xs, ys);
				// Direction is applied by negating the result: for example, 1 from OnCompare
				// becomes -1 under Descending.
				if (listView.Sorting == SortOrder.Descending)
					result = -result;
				return result;
			}
		}

		private IListViewComparer defaultComparer = new TextComparer();

		#endregion
		#region void DoSpringyColumn ...
		private void DoSpringyColumn() {
			// only works if set to Details view
			if ((View == View.Details) && (SpringColumn > -1) && (SpringColumn < Columns.Count)) {
				int springyColumnWidth = 0;
				// Each other column counts its width plus 1. Example: a 400-wide control with
				// columns of 100 and 80 and a 17-wide scroll bar gives 101+81+17+2 = 201, so the
				// spring column gets 199.
				for (int i = 0; i < Columns.Count; i++) {
					if (i != SpringColumn)
						springyColumnWidth += Columns[i].Width + 1;
				}
				if (m_VScrollBarWidth == 0) {
					// A throwaway scroll bar is created only to read its default width, which is
					// then cached.
					using (VScrollBar vscroll = new VScrollBar()) {
						m_VScrollBarWidth = vscroll.Width;
					}
				}
				springyColumnWidth += m_VScrollBarWidth + 2;
				// The spring column never drops below 10 pixels, even when the other columns
				// overflow.
				Columns[SpringColumn].Width = Math.Max(10, Width - springyColumnWidth);
			} // if
		} // void DoSpringyColumn
		#endregion
		#region Dispose
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					// The image lists were created inside this container, so they are freed here.
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
		}
		#endregion

		private System.ComponentModel.Container components = null;

		#region void UpdateColors ...
		private void UpdateColors() {
		} // void UpdateColors
		#endregion
		#region void SetSelectedVisible ...
		private void SetSelectedVisible() {
			int selectedCount = SelectedIndices.Count;
			if (EnsureSelectedVisible && (selectedCount > 0)) {
				// The last selected index is scrolled to first and the first index last, so with
				// several rows selected the first one wins if both don't fit.
				EnsureVisible(SelectedIndices[selectedCount - 1]);
				if (selectedCount > 1)
					EnsureVisible(SelectedIndices[0]);
			}
		} // void SetSelectedVisible
		#endregion

		#region Bitmap GetArrowBitmap(ArrowType type) ...
		/// <summary>
		/// Create a triangular arrow bitmap.
		/// </summary>
		private Bitmap GetArrowBitmap(ArrowType type) {
			// A 16x16 bitmap, filled transparent so only the lines show in the image lists. The
			// ascending shape has its apex at y=4 and base at y=11; descending is the reverse.
			// Edges use the light and dark system control pens.
			Bitmap image = new Bitmap(16, 16);
			Graphics graphics = Graphics.FromImage(image);
			Pen penLightLight = SystemPens.ControlLightLight;
			Pen penDark = SystemPens.ControlDark;
			graphics.FillRectangle(Brushes.Transparent, 0, 0, 16, 16);

			if (type == ArrowType.Ascending) {
				graphics.DrawLine(penLightLight, 4, 11, 11, 11);
				graphics.DrawLine(penLightLight, 11, 11, 8, 4);
				graphics.DrawLine(penDark, 7, 4, 4, 11);
			} else if (type == ArrowType.Descending) {
				graphics.DrawLine(penLightLight, 8, 11, 11, 4);
				graphics.DrawLine(penDark, 7, 11, 4, 4);
				graphics.DrawLine(penDark, 4, 4, 11, 4);
			}
			// Only the Graphics is disposed; the caller owns the returned bitmap.
			graphics.Dispose();
			return image;
		} // Bitmap GetArrowBitmap
		#endregion
		#region void ShowHeaderIcon(int columnIndex, SortOrder sortOrder) ...
		private void ShowHeaderIcon(int columnIndex, SortOrder sortOrder) {
			// Ignores -1 and other stale indices, so callers may pass an unset column.
			if ((columnIndex < 0) || (columnIndex >= Columns.Count))
				return;

			// get a handle to the header
			IntPtr hdr = (IntPtr) User32.SendMessage(Handle, LVM.GETHEADER, 0, 0);
			ColumnHeader col = this.Columns[columnIndex];

			HDITEM hdrItem = new HDITEM();
			// The mask limits HDM_SETITEM to format and image, so the header text is left
			// untouched.
			hdrItem.mask = HDI.FMT | HDI.IMAGE;

			HorizontalAlignment colAlign = col.TextAlign;
			// Header alignment follows the column's TextAlign; the arrow sits on the right for
			// left and centered columns only.
			if (colAlign == HorizontalAlignment.Left) {
				hdrItem.fmt = HDF.STRING | HDF.BITMAP_ON_RIGHT | HDF.LEFT;
			} else if (colAlign == HorizontalAlignment.Center) {
				hdrItem.fmt = HDF.STRING | HDF.BITMAP_ON_RIGHT | HDF.CENTER;
			} else {
				hdrItem.fmt = HDF.STRING | HDF.RIGHT;
			}

			// Only a real sort order gets the image flag; None sends iImage -1 without HDF.IMAGE,
			// which removes the arrow.
			if (sortOrder != SortOrder.None) {
				// set the image format flag
				hdrItem.fmt |= HDF.IMAGE;

				// set the image
				hdrItem.iImage = (sortOrder == SortOrder.Ascending) ? m_AscendingIndex : m_DescendingIndex;
			} else {
				hdrItem.iImage = -1;
			}

			User32.SendMessage(hdr, HDM.SETITEMW, columnIndex, ref hdrItem);
		} // void ShowHeaderIcon
		#endregion

		#region BeginSuppressEraseBackground, EndSuppressEraseBackground ...
		/// <summary>
		/// Calls nest: each Begin needs a matching End before erasing resumes.
		/// </summary>
		public void BeginSuppressEraseBackground() {
			m_SuppressEraseBackground++;
		}

		public void EndSuppressEraseBackground() {
			// Extra End calls stop at zero rather than going negative.
			if (m_SuppressEraseBackground > 0)
				m_SuppressEraseBackground--;
		}
		#endregion

		#region WndProc (Suppress background erase) ...
		protected override void WndProc(ref Message m) {
			// While suppressed, WM_ERASEBKGND is swallowed and never reaches the base control.
			if (m.Msg == (int)WM.ERASEBKGND && m_SuppressEraseBackground > 0)
				return;
			base.WndProc(ref m);

			// If scrolled, set focus
			if (m.Msg == (int)WM.HSCROLL || m.Msg == (int)WM.VSCROLL) {
				this.Focus();
			}
		} // protected void WndProc
		#endregion

		public ListViewEx() {
			// Must run first, because the image lists below are created in its components
			// container.
			InitializeComponent();
			m_SuppressEraseBackground = 0;
			m_VScrollBarWidth = 0;
			this.ListViewItemSorter = new ListViewItemComparer(this);

			SmallImageList = new ImageList(components);
			SmallImageList.ImageSize = new Size(16, 16);
			LargeImageList = new ImageList(components);
			LargeImageList.ImageSize = new Size(32, 32);
			Bitmap ascendingArrow = this.GetArrowBitmap(ArrowType.Ascending);
			Bitmap descendingArrow = this.GetArrowBitmap(ArrowType.Descending);
			// Both lists start empty and get the same images in the same order, so ascending is
			// index 0 and descending index 1 in each.
			m_AscendingIndex = SmallImageList.Images.Add(ascendingArrow, Color.Transparent);
			LargeImageList.Images.Add(ascendingArrow, Color.Transparent);
			m_DescendingIndex = SmallImageList.Images.Add(descendingArrow, Color.Transparent);
			LargeImageList.Images.Add(descendingArrow, Color.Transparent);

			ImageListManager = new ImageListManager(SmallImageList);
		}
	}

}
