using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Chrome.UI
{
	/// <summary>
	/// Tweaked to use Tahoma instead of varying fonts.
	/// </summary>
	public class ChromeNotifyForm : Rennonor.Forms.NotifyForm
	{
		private System.Windows.Forms.PictureBox pictureBoxLogo;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public ChromeNotifyForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		protected override void OnLoad(EventArgs e)
		{
			try
			{
				// Keeps the designer's font size and changes only the family.
				Font = new Font ("Tahoma", Font.Size);
			}
			catch
			{
				// If Tahoma can't be created, the form keeps its current font and still loads.
				Rennonor.Diagnostics.Log.Error ("Couldn't switch to Tahoma");
			}
			// Called after the switch so Load handlers already see Tahoma.
			base.OnLoad (e);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ChromeNotifyForm));
			this.pictureBoxLogo = new System.Windows.Forms.PictureBox();
			this.panelHeader.SuspendLayout();
			// 
			// panelHeader
			// 
			this.panelHeader.Controls.Add(this.pictureBoxLogo);
			this.panelHeader.Name = "panelHeader";
			this.panelHeader.Size = new System.Drawing.Size(158, 21);
			this.panelHeader.Controls.SetChildIndex(this.pictureBoxLogo, 0);
			// 
			// pictureBoxLogo
			// 
			this.pictureBoxLogo.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxLogo.Dock = System.Windows.Forms.DockStyle.Left;
			this.pictureBoxLogo.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxLogo.Image")));
			this.pictureBoxLogo.Location = new System.Drawing.Point(0, 0);
			this.pictureBoxLogo.Name = "pictureBoxLogo";
			this.pictureBoxLogo.Size = new System.Drawing.Size(68, 20);
			this.pictureBoxLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBoxLogo.TabIndex = 2;
			this.pictureBoxLogo.TabStop = false;
			// 
			// ChromeNotifyForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.AliceBlue;
			this.ClientSize = new System.Drawing.Size(168, 136);
			this.DockPadding.All = 5;
			this.Name = "ChromeNotifyForm";
			this.Text = "ChromeNotifyForm";
			this.panelHeader.ResumeLayout(false);

		}
		#endregion
	}
}
