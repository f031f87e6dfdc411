/*
 * Builds a fixed About dialog from AddIn.Me.Info, with a link that opens the product's web site.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Chrome.UI
{
	/// <summary>The product's name, version, copyright and web site.</summary>
	public class AboutForm : ChromeForm
	{
		public AboutForm()
		{
			AddInInfo info = AddIn.Me.Info;
			Text = "About {0}";
			PictureBox icon = new PictureBox();
			icon.SetBounds(12, 12, 32, 32);
			icon.Image = info.Icon.ToBitmap();
			Label text = new Label();
			text.SetBounds(56, 12, 300, 60);
			text.Text = string.Format("{0}\nVersion {1}\n{2}", info.Name, info.Version, info.Copyright);
			LinkLabel link = new LinkLabel();
			link.SetBounds(56, 76, 300, 20);
			link.Text = info.HttpProductUrl;
			// If the site cannot be started, the error is shown in a message box instead of
			// escaping the click handler.
			link.LinkClicked += delegate
			{
				try
				{
					Process.Start(info.HttpProductUrl);
				}
				catch (Exception e)
				{
					MessageBox.Show("The web site could not be opened: " + e.Message, info.Name);
				}
			};
			Button ok = new Button();
			ok.SetBounds(276, 104, 80, 26);
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			Controls.AddRange(new Control[] { icon, text, link, ok });
			// OK is both the accept and the cancel button, so both Enter and Escape close the
			// dialog.
			AcceptButton = CancelButton = ok;
			ClientSize = new Size(368, 142);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
		}
	}
}
