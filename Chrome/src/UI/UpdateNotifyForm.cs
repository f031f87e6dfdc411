/*
 * A small notification window that reports an available update, built on the ChromeNotifyForm
 * header panel. A centered message fills the space above a bottom panel holding a release-notes
 * link and two buttons. The controls are internal and start with placeholder text, so other code
 * in the assembly can set the message and captions.
 */
using System.Drawing;
using System.ComponentModel;
using System.Net.Sockets;
using System.Windows.Forms;
using Rennonor;
using Rennonor.Diagnostics;
using Rennonor.Win32;

namespace Chrome.UI
{
	/// <summary>
	/// Summary description for UpdateNotifyForm.
	/// </summary>
	public class UpdateNotifyForm : ChromeNotifyForm
	{
		internal System.Windows.Forms.Label labelMessage;
		private System.Windows.Forms.Panel panelBottom;
		internal System.Windows.Forms.LinkLabel linkLabelRelNotes;
		internal System.Windows.Forms.Button buttonAccept;
		internal System.Windows.Forms.Button buttonDismiss;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public UpdateNotifyForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

        /// <summary>
        /// SetChildIndex puts the fill-docked label at the front, so it is docked last and takes
        /// only the space the header and bottom panel leave.
        /// </summary>
        private void InitializeComponent()
        {
            labelMessage = new System.Windows.Forms.Label();
            panelBottom = new System.Windows.Forms.Panel();
            linkLabelRelNotes = new System.Windows.Forms.LinkLabel();
            buttonAccept = new System.Windows.Forms.Button();
            buttonDismiss = new System.Windows.Forms.Button();
            panelBottom.SuspendLayout();
            SuspendLayout();
            // 
            // panelHeader
            // 
            panelHeader.Location = new System.Drawing.Point(3, 3);
            panelHeader.Name = "panelHeader";
            panelHeader.Size = new System.Drawing.Size(208, 21);
            // 
            // labelMessage
            // 
            labelMessage.BackColor = System.Drawing.Color.Transparent;
            labelMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            labelMessage.Location = new System.Drawing.Point(3, 24);
            labelMessage.Name = "labelMessage";
            labelMessage.Size = new System.Drawing.Size(208, 107);
            labelMessage.TabIndex = 1;
            labelMessage.Text = "labelMessage";
            labelMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // panelBottom
            // 
            panelBottom.BackColor = System.Drawing.Color.Transparent;
            panelBottom.Controls.Add(linkLabelRelNotes);
            panelBottom.Controls.Add(buttonAccept);
            panelBottom.Controls.Add(buttonDismiss);
            panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            panelBottom.Location = new System.Drawing.Point(3, 131);
            panelBottom.Name = "panelBottom";
            panelBottom.Size = new System.Drawing.Size(208, 56);
            panelBottom.TabIndex = 13;
            // 
            // linkLabelRelNotes
            // 
            linkLabelRelNotes.BackColor = System.Drawing.Color.Transparent;
            linkLabelRelNotes.Dock = System.Windows.Forms.DockStyle.Top;
            linkLabelRelNotes.Location = new System.Drawing.Point(0, 0);
            linkLabelRelNotes.Name = "linkLabelRelNotes";
            linkLabelRelNotes.Size = new System.Drawing.Size(208, 17);
            linkLabelRelNotes.TabIndex = 15;
            linkLabelRelNotes.TabStop = true;
            linkLabelRelNotes.Text = "Release Notes";
            linkLabelRelNotes.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // buttonAccept
            // 
            buttonAccept.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            buttonAccept.Location = new System.Drawing.Point(44, 24);
            buttonAccept.Name = "buttonAccept";
            buttonAccept.Size = new System.Drawing.Size(56, 26);
            buttonAccept.TabIndex = 14;
            buttonAccept.Text = "button1";
            // 
            // buttonDismiss
            // 
            buttonDismiss.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            buttonDismiss.Location = new System.Drawing.Point(108, 24);
            buttonDismiss.Name = "buttonDismiss";
            buttonDismiss.Size = new System.Drawing.Size(56, 26);
            buttonDismiss.TabIndex = 13;
            buttonDismiss.Text = "button";
            // 
            // UpdateNotifyForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            ClientSize = new System.Drawing.Size(214, 190);
            Controls.Add(labelMessage);
            Controls.Add(panelBottom);
            DockPadding.All = 3;
            Font = new System.Drawing.Font("Tahoma", 8.25F);
            Name = "UpdateNotifyForm";
            Text = "Update Available";
            Controls.SetChildIndex(panelHeader, 0);
            Controls.SetChildIndex(panelBottom, 0);
            Controls.SetChildIndex(labelMessage, 0);
            panelBottom.ResumeLayout(false);
            ResumeLayout(false);
        }
		#endregion
	}
}
