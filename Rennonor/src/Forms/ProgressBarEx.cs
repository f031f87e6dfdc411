namespace Rennonor.Forms {
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// A progress bar that draws itself: the done part in ForeColor, in blocks or smooth as Style
	/// says, inside a BorderColor frame, with its Text centred on it in TextColor.
	/// </summary>
	public class ProgressBarEx : Control {
		private int value;
		private int maximum = 100;
		private ProgressStyle style = ProgressStyle.Graphical;
		private Color textColor = SystemColors.ControlText;
		private Color borderColor = SystemColors.WindowFrame;

		public ProgressBarEx() {
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
		}

		#region Public Properties
		/// <summary>Kept between 0 and Maximum.</summary>
		public int Value {
			get { return value; }
			set {
				this.value = Math.Max(0, Math.Min(value, maximum));
				Invalidate();
			}
		}

		/// <summary>At least 1; a Value above a new Maximum comes down to it.</summary>
		public int Maximum {
			get { return maximum; }
			set {
				maximum = Math.Max(1, value);
				Value = this.value;
			}
		}

		public ProgressStyle Style {
			get { return style; }
			set { style = value; Invalidate(); }
		}

		public Color TextColor {
			get { return textColor; }
			set { textColor = value; Invalidate(); }
		}

		public Color BorderColor {
			get { return borderColor; }
			set { borderColor = value; Invalidate(); }
		}
		#endregion

		#region Painting
		protected override void OnTextChanged(EventArgs e) {
			base.OnTextChanged(e);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e) {
			Graphics g = e.Graphics;
			Rectangle inside = new Rectangle(1, 1, Width - 2, Height - 2);
			g.Clear(BackColor);
			int done = (int) ((long) inside.Width * value / maximum);
			using (Brush bar = new SolidBrush(ForeColor)) {
				if (style == ProgressStyle.Fluid)
					g.FillRectangle(bar, inside.X, inside.Y, done, inside.Height);
				else {
					// Blocks two thirds as wide as the bar is high, a pixel apart; only whole blocks show.
					int block = Math.Max(2, inside.Height * 2 / 3);
					for (int x = 0; x + block <= done; x += block + 1)
						g.FillRectangle(bar, inside.X + x, inside.Y, block, inside.Height);
				}
			}
			using (Pen border = new Pen(borderColor))
				g.DrawRectangle(border, 0, 0, Width - 1, Height - 1);
			TextRenderer.DrawText(g, Text, Font, ClientRectangle, textColor,
				TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
			base.OnPaint(e);
		}
		#endregion
	}
}
