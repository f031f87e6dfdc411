/*
 * A notification form that fills the add-in's name into its message, loads a background image from
 * an embedded resource, and on its button wakes the search form and then closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Rennonor.Diagnostics;
using Rennonor.Forms;

using Chrome.UI;

namespace Chrome.Indexing
{
	/// <summary>
	/// Notification form that displays when indexing
	/// of the mailbox has finished.
	/// </summary>
	public class IndexCompleteForm : Rennonor.Forms.NotifyForm {
		internal System.Windows.Forms.Label labelMessage;
		internal System.Windows.Forms.Label labelTitle;
		internal System.Windows.Forms.Button buttonSearch;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Constructs a new form instance.
		/// </summary>
		public IndexCompleteForm() {
			InitializeComponent();
			// The designer text holds a {0} placeholder, so this runs after InitializeComponent
			// and replaces it with the add-in's name.
			labelMessage.Text=String.Format(labelMessage.Text, AddIn.Me.Info.Name);
			// Bitmap(Type, string) loads a manifest resource named relative to UpdateNotifyForm's
			// namespace, not this form's.
			this.BackgroundImage = new Bitmap(typeof(UpdateNotifyForm), "reminder.jpg");
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.labelMessage = new System.Windows.Forms.Label();
			this.labelTitle = new System.Windows.Forms.Label();
			this.buttonSearch = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// pictureBoxClose
			// 
			this.pictureBoxClose.Location = new System.Drawing.Point(232, 8);
			this.pictureBoxClose.Name = "pictureBoxClose";
			// 
			// labelMessage
			// 
			this.labelMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelMessage.BackColor = System.Drawing.Color.Transparent;
			this.labelMessage.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelMessage.Location = new System.Drawing.Point(0, 48);
			this.labelMessage.Name = "labelMessage";
			this.labelMessage.Size = new System.Drawing.Size(256, 112);
			this.labelMessage.TabIndex = 1;
			this.labelMessage.Text = "{0} has finished indexing your mailbox.";
			this.labelMessage.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelTitle
			// 
			this.labelTitle.BackColor = System.Drawing.Color.Transparent;
			this.labelTitle.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelTitle.Location = new System.Drawing.Point(56, 8);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(168, 32);
			this.labelTitle.TabIndex = 3;
			this.labelTitle.Text = "Indexing Complete";
			// 
			// buttonSearch
			// 
			this.buttonSearch.Location = new System.Drawing.Point(80, 168);
			this.buttonSearch.Name = "buttonSearch";
			this.buttonSearch.Size = new System.Drawing.Size(88, 24);
			this.buttonSearch.TabIndex = 11;
			this.buttonSearch.Text = "Go Search";
			this.buttonSearch.Click += new System.EventHandler(this.searchClicked);
			// 
			// IndexCompleteForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 16);
			this.ClientSize = new System.Drawing.Size(256, 200);
			this.Controls.Add(this.buttonSearch);
			this.Controls.Add(this.labelTitle);
			this.Controls.Add(this.labelMessage);
			this.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "IndexCompleteForm";
			this.Text = "Update Available";
			this.Controls.SetChildIndex(this.pictureBoxClose, 0);
			this.Controls.SetChildIndex(this.labelMessage, 0);
			this.Controls.SetChildIndex(this.labelTitle, 0);
			this.Controls.SetChildIndex(this.buttonSearch, 0);
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// The search form is woken before this notification closes.
		/// </summary>
		private void searchClicked(object sender, EventArgs e) {
			AddIn.Me.SearchForm.Wakeup();
			this.Close();
		}

	}

}
