using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Drawing.Design;


namespace Rennonor.Wizard.Controls
{
	/// <summary>
	/// A Windows Forms label control that displays a multi-item bulleted list
	/// </summary>
	public class BulletList : System.Windows.Forms.Label
	{
		/// <summary>
		/// Private member for collection of strings bound to each new line of text
		/// </summary>
		private StringCollection items;

		/// <summary>
		/// Character that will be used as the bullet on each entry
		/// </summary>
		private char bulletCharacter = '•';

		/// <summary>
		/// Constructor for the control
		/// </summary>
		public BulletList() : base()
		{
			items = new StringCollection(); 
		}

		/// <summary>
		/// Content serialization makes the designer save the item strings themselves. The property
		/// has no setter, so the collection created in the constructor is the only one.
		/// </summary>
		[
		Browsable(true),		
		Editor("System.Windows.Forms.Design.StringCollectionEditor, System.Design", "System.Drawing.Design.UITypeEditor, System.Drawing"),
		Category("Appearance"), 
		Description("A collection of items to appear with a bullet"),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
		]
		public virtual StringCollection Items 
		{
			get 
			{ 
				return items; 
			}
		}

		[
		Browsable(true), 
		Category("Appearance"), 
		Description("Gets/Sets the character that will be displayed before each bulleted item"), 
		DefaultValue('•')
		]
		public virtual char BulletCharacter
		{
			get { return bulletCharacter; }
			set { bulletCharacter = value; }
		}

		/// <summary>
		/// Paint method
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;

			PointF textPos = new PointF(0,0);
			using (Brush brush = new SolidBrush(this.ForeColor))
			{
				StringFormat strFormat = StringFormat.GenericTypographic;
				SizeF lineSize = g.MeasureString(this.Text, this.Font);
				g.DrawString(this.Text, this.Font, brush, textPos, strFormat);

				// With no items, only the heading is drawn. The base label painting is not called,
				// so this method draws everything.
				foreach (string line in items)
				{
					// prepend the designated bullet character to each item
					string itemLine = this.BulletCharacter + " " + line;

					// Each row moves down by the height of the row above it. The first item
					// therefore sits below the heading, which was measured without the typographic
					// format used to draw it.
					textPos.Y += lineSize.Height;
					lineSize = g.MeasureString(itemLine, this.Font);
					System.Diagnostics.Trace.WriteLine(textPos.ToString());
					g.DrawString(itemLine, this.Font, brush, textPos, strFormat);
				}
				strFormat.Dispose();
			}
		}
	}
}
