using System;
using System.Windows.Forms;

namespace Chrome.UI
{
	/// <summary>
	/// The base of the add-in's windows: the "{0}" in a title set by the designer becomes the
	/// product's name, and the window gets the product's icon.
	/// </summary>
	public class ChromeForm : Form
	{
		protected override void OnLoad(EventArgs e)
		{
			if (AddIn.Me != null)
			{
				Text = string.Format(Text, AddIn.Me.Info.Name);
				Icon = AddIn.Me.Info.Icon;
			}
			base.OnLoad(e);
		}
	}
}
