/*
 * Shows a pop-up that tracks the current indexer's overall state for as long as the window handle
 * exists: it registers as a viewer when the handle is created and unregisters when the handle is
 * destroyed. Each state change reported through OnOverall rewrites the message, the action button
 * caption and the text colour. If the ShowIndexerNotify option is on, it then reveals the form.
 * The button opens the search form when indexing ended idle with no errors, and the indexer form
 * otherwise; ticking the checkbox turns the option off and saves it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Chrome.UI
{
	/// <summary>
	/// Provides a visible signal as to the indexer's status.
	/// </summary>
	public class IndexerNotifyForm : ChromeNotifyForm, Chrome.Indexing.IViewer
	{
		internal System.Windows.Forms.Label labelMessage;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button buttonAction;
		private System.Windows.Forms.CheckBox checkBoxSupress;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Lets OnOverall ignore callbacks that arrive before the constructor has finished building
		/// the controls.
		/// </summary>
		private bool m_initialized = false;
		/// <summary>
		/// Starts at Idle, so a first report of Idle is not a change and shows no pop-up.
		/// </summary>
		private Chrome.Indexing.Indexer.IndexerState m_LastState;

		public IndexerNotifyForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			m_LastState = Chrome.Indexing.Indexer.IndexerState.Idle;
			m_initialized = true;
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated (e);
			// Registration comes after base.OnHandleCreated so the handle exists before any
			// callback touches the controls.
			Chrome.Indexing.Indexer.CurrentIndexer.RegisterViewer (this);
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			Chrome.Indexing.Indexer.CurrentIndexer.UnregisterViewer (this);
			base.OnHandleDestroyed (e);
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing (e);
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
			this.labelMessage = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.checkBoxSupress = new System.Windows.Forms.CheckBox();
			this.buttonAction = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelHeader
			// 
			this.panelHeader.Name = "panelHeader";
			this.panelHeader.Size = new System.Drawing.Size(128, 21);
			// 
			// labelMessage
			// 
			this.labelMessage.BackColor = System.Drawing.Color.Transparent;
			this.labelMessage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labelMessage.Location = new System.Drawing.Point(3, 24);
			this.labelMessage.Name = "labelMessage";
			this.labelMessage.Size = new System.Drawing.Size(128, 51);
			this.labelMessage.TabIndex = 1;
			this.labelMessage.Text = "text";
			this.labelMessage.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.labelMessage.Click += new System.EventHandler(this.labelMessage_Click);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.Transparent;
			this.panel1.Controls.Add(this.checkBoxSupress);
			this.panel1.Controls.Add(this.buttonAction);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(3, 75);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(128, 48);
			this.panel1.TabIndex = 3;
			// 
			// checkBoxSupress
			// 
			this.checkBoxSupress.BackColor = System.Drawing.Color.Transparent;
			this.checkBoxSupress.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.checkBoxSupress.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.checkBoxSupress.Location = new System.Drawing.Point(4, 0);
			this.checkBoxSupress.Name = "checkBoxSupress";
			this.checkBoxSupress.Size = new System.Drawing.Size(120, 24);
			this.checkBoxSupress.TabIndex = 1;
			this.checkBoxSupress.Text = "Hide these pop-ups";
			this.checkBoxSupress.CheckedChanged += new System.EventHandler(this.checkBoxSupress_CheckedChanged);
			// 
			// buttonAction
			// 
			this.buttonAction.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonAction.Location = new System.Drawing.Point(24, 24);
			this.buttonAction.Name = "buttonAction";
			this.buttonAction.Size = new System.Drawing.Size(80, 23);
			this.buttonAction.TabIndex = 0;
			this.buttonAction.Text = "action";
			this.buttonAction.Click += new System.EventHandler(this.buttonAction_Click);
			// 
			// IndexerNotifyForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(134, 126);
			this.Controls.Add(this.labelMessage);
			this.Controls.Add(this.panel1);
			this.DockPadding.All = 3;
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.Name = "IndexerNotifyForm";
			this.Text = "Lookout";
			this.Controls.SetChildIndex(this.panelHeader, 0);
			this.Controls.SetChildIndex(this.panel1, 0);
			this.Controls.SetChildIndex(this.labelMessage, 0);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void buttonAction_Click(object sender, System.EventArgs e)
		{
			Rennonor.Diagnostics.Log.Debug ("Clicked {0}", buttonAction.Text);
			// Matches the "&Search!" caption set in OnOverall: idle with zero errors means search,
			// and anything else shows the indexer form.
			if (Chrome.Indexing.Indexer.CurrentIndexer.State == Chrome.Indexing.Indexer.IndexerState.Idle
				&& Chrome.Indexing.Indexer.CurrentIndexer.OverallTask.Errors == 0)
			{
				AddIn.Me.SearchForm.Show();
				AddIn.Me.SearchForm.Activate();
			}				
			else
			{
				IndexerForm.CurrentForm.Show();
				IndexerForm.CurrentForm.Activate();
			}
			Conceal();
		}

		private void checkBoxSupress_CheckedChanged(object sender, System.EventArgs e)
		{
			Rennonor.Diagnostics.Log.Debug ("Clicked checkBoxSupress, now" + "={0}", checkBoxSupress.Checked);
			// Unticking the box does not turn the option back on here.
			if (checkBoxSupress.Checked)
			{
				AddIn.Me.Options.ShowIndexerNotify = false;
				AddIn.Me.Options.Save();
				Conceal();
			}
		}

		private void labelMessage_Click(object sender, System.EventArgs e)
		{
			IndexerForm.CurrentForm.Show();
			IndexerForm.CurrentForm.Activate();
			Conceal();
		}

		public void OnOverall(Chrome.Indexing.Indexer sender, bool clearall)
		{
			if (!m_initialized)
				return;
			try
			{
				// Only transitions are handled; repeated reports of the same state leave the text
				// and visibility as they are.
				if (sender.State == m_LastState)
					return;
				switch (sender.State)
				{
					case Chrome.Indexing.Indexer.IndexerState.Idle:
						labelMessage.Text = sender.Exception == null ? "Indexing complete" : "Fatal error while indexing.  Indexing stopped.";
						if (sender.OverallTask.Errors == 0)
							buttonAction.Text = "&Search!";
						else
							buttonAction.Text = "&Show";
						break;
					case Chrome.Indexing.Indexer.IndexerState.Stopped:
						labelMessage.Text = "Background indexing has been stopped";
						buttonAction.Text = "&Show";
						break;
					case Chrome.Indexing.Indexer.IndexerState.Running:
						labelMessage.Text = "Updating your index in the background";
						buttonAction.Text = "&Show";
						break;
				}
				if (sender.OverallTask.Errors > 0)
				{
					string template;
					// With 1234 errors, the second template gives "There were 1,234 indexing
					// errors".
					if (sender.OverallTask.Errors == 1)
						template = "There was one indexing error";
					else
						template = "There were {0:#,###,##0} indexing errors";
					labelMessage.Text += "\n" + string.Format(template, sender.OverallTask.Errors);
					labelMessage.ForeColor = Color.Red;
				}
				else
					labelMessage.ForeColor = SystemColors.ControlText;

				if (AddIn.Me.Options.ShowIndexerNotify)
				{
					// A Stopped state updates the text but does not pop the form up.
					if (sender.State == Chrome.Indexing.Indexer.IndexerState.Running
						|| sender.State == Chrome.Indexing.Indexer.IndexerState.Idle)
					{
						// Clearing the box raises CheckedChanged, whose handler does nothing while
						// the box is unchecked.
						checkBoxSupress.Checked = false;
						// Error-free states are revealed for five seconds; when there are errors,
						// the overload without a timeout is used.
						if (sender.OverallTask.Errors == 0)
							Reveal (TimeSpan.FromSeconds (5));
						else
							Reveal();
					}
				}
				// Recorded only after the UI has been updated, so if an exception is thrown
				// earlier the state is not stored and the next report handles it again.
				m_LastState = sender.State;
			}
			catch (Exception ex)
			{
				Rennonor.Diagnostics.Log.Error (ex);
			}
		}

		/// <summary>
		/// Per-task updates and messages are ignored; this form reacts only to the overall state.
		/// </summary>
		public void OnUpdateTask(Chrome.Indexing.Indexer sender, int index)
		{
			return;
		}

		public void OnMessage(Chrome.Indexing.Indexer sender, Rennonor.Text.MessageString message)
		{
			return;
		}
	}
}
