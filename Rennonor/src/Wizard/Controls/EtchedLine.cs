using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Rennonor.Wizard.Controls
{
	# region Class Doc Comments

	/// <summary>
	/// A redux control to provided etched lines to use for section dividers...
	/// </summary>

	# endregion

	public class EtchedLine : System.Windows.Forms.Control
	{
		/// <summary>
		/// Class constructor.
		/// </summary>
		public EtchedLine()
		{
		}

		# region Control Overrides

		/// <summary>
		/// Called when the control needs repainting.
		/// </summary>
		/// <param name="pe">Specifies the event parameters.</param>

		protected override void OnPaint(PaintEventArgs pe)
		{
			// Draw the lines
			Graphics g = pe.Graphics;
			// Middle gray line
			using(Pen GrayPen = new Pen(Color.FromArgb(0x80,0x80,0x80))) 
			{
				// Row 0 gets the gray line and row 1 the white one below it. The pair gives the
				// engraved look, so the control is only ever two pixels tall.
				g.DrawLine(GrayPen, new Point(0, 0), new Point(this.Width, 0));
			}
			// White bottom line
			g.DrawLine(Pens.White, new Point(0, 1), new Point(Width, 1));
			
			// Call base class implementation
			base.OnPaint(pe);
		}

		# endregion

		/// <summary>
		/// Gets the default size of the control.
		/// </summary>

		protected override Size DefaultSize 
		{
			get
			{
				// A new line starts 75 pixels wide and 2 pixels tall, one pixel for each drawn
				// row.
				return new Size(75,2);
			}
		}

		# region Public Properties

		/// <summary>
		/// Gets/Sets the width of line
		/// </summary>

		[CategoryAttribute("Layout"),
		DescriptionAttribute("Gets/Sets the width of the line"),
		BrowsableAttribute(true)]
		public int Width 
		{
			get 
			{
				return base.Size.Width;
			}
			set 
			{
				// Any width can be set, but the height is always forced back to 2 so the two drawn
				// rows fill the control exactly.
				base.Size = new Size(value,2);
			}
		}

		# endregion
	}
}
