/*
 * Shows the indexer's progress: a status line with a progress bar, a sliding window of task rows,
 * and a list of messages. One lazily created form is shared through CurrentForm. It registers
 * itself as a viewer of the current indexer while its window handle exists. OnOverall,
 * OnUpdateTask and OnMessage each take the indexer as sender, do nothing until the constructor has
 * finished building the controls, report exceptions with BugBox, and end with CheckUpdate, which
 * forces a repaint only if at least 100 ms have passed since the last one. The Start/Stop button
 * keeps its mode as a bool in its Tag: SetStartStopButton writes it and the click handler reads
 * it.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Chrome;
using Chrome.Indexing;
using Chrome.Support;
using Chrome.UI;
using Rennonor.Diagnostics;
using Rennonor.Text;
using BugBox = Chrome.Support.BugBox;

namespace Chrome.UI
{
	public class IndexerForm : ChromeForm, IViewer
	{
		/// <summary>
		/// Backing field for CurrentForm; OnClosed sets it back to null so a closed form is not
		/// handed out again.
		/// </summary>
		private static IndexerForm m_Singleton = null;

		//
		// notes on displaying errors
		//
		// show different mesage types with different color and icon
		//


		const int UpdateInterval = 100;		// minimum number of milliseconds between UI updates

		DateTime m_LastUpdateTime;			// used to won't update too fast
		const int TaskWindowSize = 512;		// keep only a window of 512 task rows, because adding more task rows
		int m_minTask;						// is slow to display, and keeping a lot in memory just wastes resources
		/// <summary>
		/// Row r of listViewTasks shows task m_minTask + r, and m_maxTask is the highest task index
		/// seen so far; OnOverall resets both to 0 when it clears the lists.
		/// </summary>
		int m_maxTask;

		/// <summary>
		/// Lets the On... handlers ignore calls that arrive before InitializeComponent has created
		/// the controls.
		/// </summary>
		bool m_initialized = false;

		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage tabPageTasks;
		private Rennonor.Forms.ListViewEx listViewTasks;
		private Rennonor.Forms.ListViewEx listViewDetails;
		private System.Windows.Forms.Button buttonStartStop;
		private System.Windows.Forms.ColumnHeader columnHeaderTask;
		private System.Windows.Forms.ColumnHeader columnHeaderProgress;
		private System.Windows.Forms.ColumnHeader columnHeaderErrors;
		private System.Windows.Forms.ColumnHeader columnHeaderIcon;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.ProgressBar progressBarOverall;
		private System.Windows.Forms.Label labelOverall;
		private System.Windows.Forms.Label labelTaskDetail;
		private System.Windows.Forms.CheckBox checkBoxRebuild;
		private System.Windows.Forms.ColumnHeader columnHeaderErrorsIcon;
		private System.Windows.Forms.ColumnHeader columnHeaderMessage;
		private System.Windows.Forms.TabPage tabPageDetails;
		private System.Windows.Forms.Label labelRate;
		private System.Windows.Forms.LinkLabel linkLabelBugReport;
		private System.ComponentModel.IContainer components;


		private IndexerForm()
		{
			InitializeComponent();
			// MinValue makes the first CheckUpdate call repaint at once.
			m_LastUpdateTime = DateTime.MinValue;
			m_initialized = true;
		}


		#region public static properties
		public static IndexerForm CurrentForm
		{
			get
			{
				if (m_Singleton == null)
				{
					m_Singleton = new IndexerForm();
				}
				return m_Singleton;
			}
		}
		#endregion


		#region public methods
		/// <summary>
		/// A minimized window is restored first, so that calling this on an existing form brings it
		/// forward instead of leaving it iconic.
		/// </summary>
		public void ShowFront()
		{
			if (WindowState == FormWindowState.Minimized)
			{
				WindowState = FormWindowState.Normal;
			}
			Show();
			Activate();
		}
		#endregion


		#region public methods -- for reacting to IViewer events indexer events


		public void OnOverall(Indexer sender, bool clearall)
		{
			if (!m_initialized)
				return;
			try
			{
				if (clearall)
				{
					listViewTasks.Items.Clear();
					listViewDetails.Items.Clear();
					linkLabelBugReport.Visible = false;
					m_minTask = m_maxTask = 0;
				}

				labelRate.Text = "";

				switch (sender.State)
				{
					case Indexer.IndexerState.Idle:
						labelOverall.Text = sender.OverallTask.Errors == 0 ? "Ready" : "Finished";
						Text = "Indexer";
						SetStartStopButton(true);
						checkBoxRebuild.Enabled = true;
						// Both Idle and Stopped set AutoSuspend; Running leaves it as it is.
						AddIn.Me.Launcher.AutoSuspend = true;
						break;
					case Indexer.IndexerState.Stopped:
						labelOverall.Text = "Stopped";
						Text = "Indexer Stopped";
						SetStartStopButton(true);
						checkBoxRebuild.Enabled = true;
						AddIn.Me.Launcher.AutoSuspend = true;
						break;
					case Indexer.IndexerState.Running:
						// A Done or Total of -1 takes the else branch; otherwise, for example,
						// Done 1234 and Total 5000 read "1,234 of 5,000 folders indexed".
						if (sender.OverallTask.Progress.Done != -1 && sender.OverallTask.Progress.Total != -1)
						{
							labelOverall.Text = string.Format("{0:#,###,##0} of {1:#,###,##0} folders indexed",
								sender.OverallTask.Progress.Done, sender.OverallTask.Progress.Total);
							Text = string.Format("{0:##0}% Indexed", sender.OverallTask.Progress.Percent);
							// labelRate was blanked above, so rates of 1 document/second or less
							// leave it empty.
							if (sender.Rate > 1.0)
							{
								labelRate.Text = string.Format("Indexing {0:#,###,##0.0} documents/second", sender.Rate);
							}
						}
						else
						{
							labelOverall.Text = "Indexing...";
							Text = "Indexing";
						}
						if (sender.IsSuspended)
						{
							labelOverall.Text += " (Paused)";
						}

						SetStartStopButton(false);
						checkBoxRebuild.Enabled = false;
						break;
					default:
						labelOverall.Text = String.Format("Indexer in unknown state ({0})", sender.State.ToString());
						Text = "Indexer";
						SetStartStopButton(false);
						break;
				}

				// Maximum is assigned before Value because ProgressBar rejects a Value outside its
				// range.
				if (sender.OverallTask.Progress.Total > 0 && sender.OverallTask.Progress.Done >= 0)
				{
					progressBarOverall.Maximum = sender.OverallTask.Progress.Total;
					progressBarOverall.Value = sender.OverallTask.Progress.Done;
					progressBarOverall.Enabled = true;
				}
				else
				{
					progressBarOverall.Enabled = false;
				}

				int errors = sender.OverallTask.Errors;
				if (errors > 0)
				{
					// For example, 3 errors while Idle give "Finished: 3 Errors"; Plural keeps
					// "Error" for 1.
					labelOverall.Text = labelOverall.Text + ": " + errors + " " + Plural("Error", errors);
					labelOverall.ForeColor = Color.Red;
				}
				else
				{
					labelOverall.ForeColor = SystemColors.ControlText;
				}

				if (sender.Messages.Count > 0)
				{
					labelOverall.Text += "   (please see details)";
				}

				// Once idle with messages listed, the Details tab is brought up, unless the tab
				// control itself has focus.
				if (sender.IsIdle && !tabControl.Focused && listViewDetails.Items.Count > 0)
				{
					tabControl.SelectedTab = tabPageDetails;
				}

				if (sender.IsIdle && sender.Exception != null)
				{
					BugBox.Show(sender.Exception);
				}


				CheckUpdate();
			}
			catch (Exception x)
			{
				BugBox.Show(x);
			}
		}


		/// <summary>
		/// Keeps at most TaskWindowSize rows. Example: with min 0, max 511 and 512 rows, index 512
		/// gives newMinTask 1, so row 0 is removed, min becomes 1 and the task lands in row 511. A
		/// jump to index 2000 gives newMinTask 1489, which is above max, so the list is cleared and
		/// the task becomes row 0.
		/// </summary>
		public void OnUpdateTask(Indexer sender, int index)
		{
			if (!m_initialized)
				return;
			try
			{
				// check for new window
				if (index < m_minTask)
				{
					// Tasks that have already slid out of the window are not shown again.
					return;
				}
				if (index > m_maxTask)
				{
					if (index >= m_minTask + TaskWindowSize)
					{
						int newMinTask = index - TaskWindowSize + 1;
						if (newMinTask > m_maxTask)
						{
							listViewTasks.Items.Clear();
							m_maxTask = m_minTask = index;
						}
						else
						{
							// get count of rows to remove
							int removeCount = newMinTask - m_minTask;
							// Removing more rows than exist would fail, so clearing covers that
							// case.
							if (removeCount > listViewTasks.Items.Count)
							{
								listViewTasks.Items.Clear();
							}
							else
							{
								for (int i = 0; i < removeCount; i++)
								{
									listViewTasks.Items.RemoveAt(0);
								}
							}
							m_minTask = newMinTask;
						}
					}
				}
				if (index > m_maxTask)
				{
					m_maxTask = index;
				}


				// add new items
				int row = index - m_minTask;
				IndexerTask task = sender.Tasks[index];
				// Pads with empty rows up to the target row, so skipped indexes leave blank rows
				// for later updates to fill.
				for (int i = listViewTasks.Items.Count; i <= row; i++)
				{
					listViewTasks.Items.Add(new ListViewItem());
				}

				SetTaskItem(row, task);
				// While the user is not in the list, it follows the latest task. Otherwise the
				// detail label changes only when this row is the selected one.
				if (!listViewTasks.Focused)
				{
					listViewTasks.EnsureVisible(row);
					if (!listViewTasks.Items[row].Selected)
					{
						listViewTasks.Items[row].Selected = true;
					}
					labelTaskDetail.Text = task.Details;
				}
				else if (listViewTasks.Items[row].Selected)
				{
					labelTaskDetail.Text = task.Details;
				}
				CheckUpdate();
			}
			catch (Exception x)
			{
				BugBox.Show(x);
			}
		}


		/// <summary>
		/// Appends one row per message. The text goes in the second column because the first holds
		/// the icon; errors use image 1, the same one SetTaskItem uses for task errors. Any message
		/// makes the bug-report link visible.
		/// </summary>
		public void OnMessage(Indexer sender, MessageString message)
		{
			if (!m_initialized)
				return;
			try
			{
				ListViewItem lvi = new ListViewItem();
				lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, message.Text));
				switch (message.Level)
				{
					case MessageLevel.Debug:
						lvi.ForeColor = Color.Blue;
						break;
					case MessageLevel.Info:
						// default black
						break;
					case MessageLevel.Warning:
						lvi.ForeColor = Color.DarkOrange;
						break;
					case MessageLevel.Error:
						lvi.ForeColor = Color.Red;
						lvi.ImageIndex = 1;
						break;
				}

				listViewDetails.Items.Add(lvi);

				linkLabelBugReport.Visible = true;

				CheckUpdate();
			}
			catch (Exception x)
			{
				BugBox.Show(x);
			}
		}
		#endregion


		#region protected methods -- for Form event handling

		/// <summary>
		/// Registration follows the lifetime of the window handle, so the viewer is registered only
		/// while the form has a handle.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated (e);
			Indexer.CurrentIndexer.RegisterViewer(this);
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			Indexer.CurrentIndexer.UnregisterViewer(this);
			base.OnHandleDestroyed (e);
		}
			
		protected override void OnClosed(EventArgs e)
		{
			m_Singleton = null;
			base.OnClosed (e);
		}
		
		/// <summary>
		/// Each activation of the form calls Resume on the indexer.
		/// </summary>
		protected override void OnActivated(EventArgs e)
		{
			Indexer.CurrentIndexer.Resume();
			base.OnActivated (e);
		}


		protected override void Dispose( bool disposing )
		{
			
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion


		#region user interface event handling

		/// <summary>
		/// A Tag of true means the button is in Start mode. The rebuild box is cleared after
		/// starting, so the next start rebuilds only if it is checked again.
		/// </summary>
		private void buttonStartStop_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (GetStartStopButton())
				{
					Log.Debug("Clicked Start, rebuild={0}", checkBoxRebuild.Checked);
					tabControl.SelectedTab = tabPageTasks;
					Indexer.CurrentIndexer.Start(checkBoxRebuild.Checked);
					checkBoxRebuild.Checked = false;
				}
				else
				{
					Log.Debug("Clicked Stop");
					Indexer.CurrentIndexer.Stop();
				}
			}
			catch (Exception x)
			{
				BugBox.Show(x);
			}
		}

		/// <summary>
		/// Sends the indexer's whole message list rather than the visible rows; only the first
		/// argument and the title differ between the error and no-error cases.
		/// </summary>
		private void linkLabelBugReport_LinkClicked(
			object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			Log.Debug("Clicked linkLabelBugReport");

			// get messages
			IList messages = Indexer.CurrentIndexer.Messages;
			string[] lines = new string[messages.Count];
			for (int i = 0; i < lines.Length; i++)
			{
				lines[i] = messages[i].ToString();
			}
			
			if (Indexer.CurrentIndexer.OverallTask.Errors > 0)
			{
				BugReport.Send(768, "Indexing Errors", lines);
			}
			else
			{
				BugReport.Send(769, "Indexing Message", lines);
			}

		}

		/// <summary>
		/// SetTaskItem stores task.Details in each row's Tag; with no selection, or a Tag that is
		/// not a string, the label is emptied.
		/// </summary>
		private void listViewTasks_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				string intro = "";
				if (listViewTasks.SelectedItems.Count > 0)
				{
					ListViewItem item = listViewTasks.SelectedItems[0];
					string details = item.Tag as string;
					if (details != null)
					{
						intro = details;
					}
				}
				labelTaskDetail.Text = intro;
			}
			catch (Exception x)
			{
				BugBox.Show(x);
			}
		}
		#endregion




		#region private methods
		/// <summary>
		/// Both list views share imageList. Index 0 is used for completed tasks and index 1 for
		/// errors.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(IndexerForm));
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabPageTasks = new System.Windows.Forms.TabPage();
			this.listViewTasks = new Rennonor.Forms.ListViewEx();
			this.columnHeaderIcon = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderTask = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderProgress = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderErrors = new System.Windows.Forms.ColumnHeader();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.labelTaskDetail = new System.Windows.Forms.Label();
			this.tabPageDetails = new System.Windows.Forms.TabPage();
			this.listViewDetails = new Rennonor.Forms.ListViewEx();
			this.columnHeaderErrorsIcon = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderMessage = new System.Windows.Forms.ColumnHeader();
			this.linkLabelBugReport = new System.Windows.Forms.LinkLabel();
			this.progressBarOverall = new System.Windows.Forms.ProgressBar();
			this.buttonStartStop = new System.Windows.Forms.Button();
			this.labelOverall = new System.Windows.Forms.Label();
			this.checkBoxRebuild = new System.Windows.Forms.CheckBox();
			this.labelRate = new System.Windows.Forms.Label();
			this.tabControl.SuspendLayout();
			this.tabPageTasks.SuspendLayout();
			this.tabPageDetails.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left | AnchorStyles.Right;
			this.tabControl.Controls.AddRange(new System.Windows.Forms.Control[] {
																					 this.tabPageTasks,
																					 this.tabPageDetails});
			this.tabControl.Location = new System.Drawing.Point(8, 69);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(626, 189);
			this.tabControl.TabIndex = 0;
			// 
			// tabPageTasks
			// 
			this.tabPageTasks.Controls.AddRange(new System.Windows.Forms.Control[] {
																					   this.listViewTasks,
																					   this.labelTaskDetail});
			this.tabPageTasks.Location = new System.Drawing.Point(4, 22);
			this.tabPageTasks.Name = "tabPageTasks";
			this.tabPageTasks.Size = new System.Drawing.Size(618, 163);
			this.tabPageTasks.TabIndex = 0;
			this.tabPageTasks.Text = "Tasks";
			// 
			// listViewTasks
			// 
			this.listViewTasks.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							this.columnHeaderIcon,
																							this.columnHeaderTask,
																							this.columnHeaderProgress,
																							this.columnHeaderErrors});
			this.listViewTasks.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewTasks.FullRowSelect = true;
			this.listViewTasks.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewTasks.HideSelection = false;
			this.listViewTasks.InactiveRowColor = System.Drawing.Color.LightGray;
			this.listViewTasks.Location = new System.Drawing.Point(0, 0);
			this.listViewTasks.MultiSelect = false;
			this.listViewTasks.Name = "listViewTasks";
			this.listViewTasks.SelectedColumnColor = System.Drawing.Color.WhiteSmoke;
			this.listViewTasks.Size = new System.Drawing.Size(618, 137);
			this.listViewTasks.SmallImageList = this.imageList;
			this.listViewTasks.SpringColumn = 1;
			this.listViewTasks.TabIndex = 0;
			this.listViewTasks.View = System.Windows.Forms.View.Details;
			this.listViewTasks.SelectedIndexChanged += new System.EventHandler(this.listViewTasks_SelectedIndexChanged);
			// 
			// columnHeaderIcon
			// 
			this.columnHeaderIcon.Text = "";
			this.columnHeaderIcon.Width = 20;
			// 
			// columnHeaderTask
			// 
			this.columnHeaderTask.Text = "Task";
			this.columnHeaderTask.Width = 397;
			// 
			// columnHeaderProgress
			// 
			this.columnHeaderProgress.Text = "Progress";
			this.columnHeaderProgress.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.columnHeaderProgress.Width = 120;
			// 
			// columnHeaderErrors
			// 
			this.columnHeaderErrors.Text = "Errors";
			this.columnHeaderErrors.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// imageList
			// 
			this.imageList.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// labelTaskDetail
			// 
			this.labelTaskDetail.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.labelTaskDetail.Location = new System.Drawing.Point(0, 137);
			this.labelTaskDetail.Name = "labelTaskDetail";
			this.labelTaskDetail.Size = new System.Drawing.Size(618, 26);
			this.labelTaskDetail.TabIndex = 1;
			this.labelTaskDetail.Text = "task detail";
			this.labelTaskDetail.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tabPageDetails
			// 
			this.tabPageDetails.Controls.AddRange(new System.Windows.Forms.Control[] {
																						 this.listViewDetails,
																						 this.linkLabelBugReport});
			this.tabPageDetails.Location = new System.Drawing.Point(4, 22);
			this.tabPageDetails.Name = "tabPageDetails";
			this.tabPageDetails.Size = new System.Drawing.Size(618, 163);
			this.tabPageDetails.TabIndex = 1;
			this.tabPageDetails.Text = "Details";
			// 
			// listViewDetails
			// 
			this.listViewDetails.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							  this.columnHeaderErrorsIcon,
																							  this.columnHeaderMessage});
			this.listViewDetails.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewDetails.FullRowSelect = true;
			this.listViewDetails.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewDetails.InactiveRowColor = System.Drawing.Color.LightGray;
			this.listViewDetails.Location = new System.Drawing.Point(0, 0);
			this.listViewDetails.Name = "listViewDetails";
			this.listViewDetails.SelectedColumnColor = System.Drawing.Color.WhiteSmoke;
			this.listViewDetails.Size = new System.Drawing.Size(618, 147);
			this.listViewDetails.SmallImageList = this.imageList;
			this.listViewDetails.SpringColumn = 1;
			this.listViewDetails.TabIndex = 0;
			this.listViewDetails.View = System.Windows.Forms.View.Details;
			// 
			// columnHeaderErrorsIcon
			// 
			this.columnHeaderErrorsIcon.Text = "";
			this.columnHeaderErrorsIcon.Width = 20;
			// 
			// columnHeaderMessage
			// 
			this.columnHeaderMessage.Text = "Message";
			this.columnHeaderMessage.Width = 581;
			// 
			// linkLabelBugReport
			// 
			this.linkLabelBugReport.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.linkLabelBugReport.Location = new System.Drawing.Point(0, 147);
			this.linkLabelBugReport.Name = "linkLabelBugReport";
			this.linkLabelBugReport.Size = new System.Drawing.Size(618, 16);
			this.linkLabelBugReport.TabIndex = 1;
			this.linkLabelBugReport.TabStop = true;
			this.linkLabelBugReport.Text = "Submit a bug report regarding this information";
			this.linkLabelBugReport.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.linkLabelBugReport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelBugReport_LinkClicked);
			// 
			// progressBarOverall
			// 
			this.progressBarOverall.Anchor = (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right;
			this.progressBarOverall.Location = new System.Drawing.Point(8, 34);
			this.progressBarOverall.Name = "progressBarOverall";
			this.progressBarOverall.Size = new System.Drawing.Size(490, 18);
			this.progressBarOverall.TabIndex = 1;
			// 
			// buttonStartStop
			// 
			this.buttonStartStop.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
			this.buttonStartStop.Location = new System.Drawing.Point(530, 26);
			this.buttonStartStop.Name = "buttonStartStop";
			this.buttonStartStop.Size = new System.Drawing.Size(100, 27);
			this.buttonStartStop.TabIndex = 2;
			this.buttonStartStop.Text = "start/stop";
			this.buttonStartStop.Click += new System.EventHandler(this.buttonStartStop_Click);
			// 
			// labelOverall
			// 
			this.labelOverall.Anchor = (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right;
			this.labelOverall.Location = new System.Drawing.Point(8, 17);
			this.labelOverall.Name = "labelOverall";
			this.labelOverall.Size = new System.Drawing.Size(490, 17);
			this.labelOverall.TabIndex = 4;
			this.labelOverall.Text = "overall message";
			// 
			// checkBoxRebuild
			// 
			this.checkBoxRebuild.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.checkBoxRebuild.Location = new System.Drawing.Point(8, 258);
			this.checkBoxRebuild.Name = "checkBoxRebuild";
			this.checkBoxRebuild.Size = new System.Drawing.Size(216, 26);
			this.checkBoxRebuild.TabIndex = 5;
			this.checkBoxRebuild.Text = "&Rebuild index from scratch";
			// 
			// labelRate
			// 
			this.labelRate.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.labelRate.Location = new System.Drawing.Point(264, 264);
			this.labelRate.Name = "labelRate";
			this.labelRate.Size = new System.Drawing.Size(368, 23);
			this.labelRate.TabIndex = 6;
			this.labelRate.Text = "labelRate";
			this.labelRate.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// IndexerForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(642, 289);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.checkBoxRebuild,
																		  this.labelRate,
																		  this.labelOverall,
																		  this.buttonStartStop,
																		  this.progressBarOverall,
																		  this.tabControl});
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.MinimumSize = new System.Drawing.Size(300, 100);
			this.Name = "IndexerForm";
			this.Text = "{0} Indexer";
			this.tabControl.ResumeLayout(false);
			this.tabPageTasks.ResumeLayout(false);
			this.tabPageDetails.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Update paints pending invalidated areas right away; the time check limits how often that
		/// happens during bursts of indexer events.
		/// </summary>
		private void CheckUpdate()
		{
			if (DateTime.Now - m_LastUpdateTime >= TimeSpan.FromMilliseconds(UpdateInterval))
			{
				Update();
				m_LastUpdateTime = DateTime.Now;
			}
		}


		/// <summary>
		/// In Start mode Enter presses the button, and in Stop mode Escape does. Update repaints
		/// the new caption immediately.
		/// </summary>
		private void SetStartStopButton(bool start)
		{
			buttonStartStop.Tag = start;
			if (start)
			{
				buttonStartStop.Text = "&Start";
				AcceptButton = buttonStartStop;
				CancelButton = null;
			}
			else
			{
				buttonStartStop.Text = "&Stop";
				AcceptButton = null;
				CancelButton = buttonStartStop;
			}
			buttonStartStop.Update();
		}

		/// <summary>
		/// Relies on SetStartStopButton having already stored a bool in Tag.
		/// </summary>
		private bool GetStartStopButton()
		{
			return (bool) buttonStartStop.Tag;
		}


		/// <summary>
		/// A row without four subitems is rebuilt with blanks so that columns 1 to 3 can be set.
		/// The error icon overrides the complete icon because it is assigned later. Tag keeps the
		/// details for listViewTasks_SelectedIndexChanged.
		/// </summary>
		private void SetTaskItem(int index, IndexerTask task)
		{
			ListViewItem item = listViewTasks.Items[index];
			if (item.SubItems.Count != 4)
			{
				item.SubItems.Clear();
				for (int i = 0; i < 3; i++)
				{
					item.SubItems.Add("");
				}
			}
			item.SubItems[1].Text = task.Name;
			item.ImageIndex = -1;
			if (task.Progress.IsComplete)
			{
				item.SubItems[2].Text = "Complete";
				item.ImageIndex = 0;
			}
			else if (task.Progress.IsPercentMeaningful)
			{
				item.SubItems[2].Text = task.Progress.Percent.ToString("##0") + "%";
			}
			else
			{
				item.SubItems[2].Text = "   Processing...";
			}
			if (task.Errors > 0)
			{
				item.SubItems[3].Text = task.Errors + " " + Plural("error", task.Errors);
				item.ImageIndex = 1;
				item.ForeColor = Color.Red;
			}
			item.Tag = task.Details;
		}

		/// <summary>
		/// Only counts above 1 add "s"; callers pass counts of at least 1.
		/// </summary>
		private string Plural(string word, int count)
		{
			return count > 1 ? word + "s" : word;
		}
		#endregion

	}
}
