/*
 * Runs a background indexing job from a Windows Forms window and shows its progress and log. Start
 * or the Start/Stop button calls DoStart, which builds an IndexWorker from this form and the
 * current Options. Other threads reach the controls only through the safe_ members, which marshal
 * calls onto the UI thread and read or write properties by reflection. When the worker raises
 * Finished, the handler moves itself onto the UI thread, resets the controls, sends feedback
 * reports on errors or warnings, may show a completion popup, and clears the worker. Closing the
 * window can hide it instead of closing it, depending on the automatic-index setting and whether a
 * run is active.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

using Chrome;
using Chrome.UI;
using Chrome.Indexing;
using Chrome.Configuration;
using Chrome.Support;

using Rennonor.Diagnostics;
using Rennonor.Forms;

using Lucene.Net.Index;
using BugBox = Chrome.Support.BugBox;

namespace Chrome.Indexing
{
	/// <summary>
	/// Most members that touch controls assert that they run on the UI thread, so code on other
	/// threads must go through the safe_ members instead.
	/// </summary>
	public class IndexerForm : Chrome.UI.ChromeForm, IIndexerWindow
	{
		#region Member Data
		/// <summary>
		/// Changes only through the State setter, which also shows or hides the window to match.
		/// </summary>
		private IndexerWindowState state = IndexerWindowState.Hidden;

		// Form Controls
		private Label labelDocument;
		private Button buttonStartStop;
		private CheckBox checkBoxRebuild;
		private CheckBox checkBoxDetails;
		private Label labelErrors;
		private Label labelPerformance;
		private TextBox textBoxInfo;
		private Label labelProgress;
		private ProgressBarEx progressBar;
		private ProgressBarEx progressBarTotal;
		private Panel panelHeader;
		private Panel panelProgress;
		private Panel panelControls;
		private Panel panelDetails;
		private Panel panelDetailsFooter;

		// Window event handlers
		public event EventHandler IndexStarted;
		public event EventHandler IndexStopped;

		// Indexer State
		private IndexWorker worker = null;

		// Form Design info, used for restoring
		private Color progressBar_designColor;
		private Color labelErrors_designColor;
		/// <summary>
		/// ResetStopped puts the title back to this designer text at the end of every run.
		/// </summary>
		private string form_designText;

		// Settings
		private bool automaticIndex;
		/// <summary>
		/// One-shot request: NotifyIndexComplete clears it once it has been handled.
		/// </summary>
		private bool notifyWhenIndexComplete = false;
		private string indexDirectory;
		private Options options;

		/// <summary>
		/// Holds at most one open completion popup; notifyForm_Closed nulls it so a later run can
		/// show a new one.
		/// </summary>
		private IndexCompleteForm notifyForm = null;

		/// <summary>
		/// Replaced in the constructor by the designer height of panelDetails, and used to grow or
		/// shrink the form when the details panel is toggled.
		/// </summary>
		private int heightPanelDetails = 150;
		#endregion

		#region Properties
		public IndexerWindowState State      // window state
		{
			get
			{
				Debug.Assert(!this.InvokeRequired);
				return this.state;
			}
			set
			{
				Debug.Assert(!this.InvokeRequired);
				// Normal makes the window visible, raises it and puts it in the taskbar; Hidden
				// minimises it, takes it out of the taskbar and hides it. Any other value is only
				// stored.
				switch (value)
				{
				case IndexerWindowState.Normal:
					Visible = true;
					BringToFront();
					WindowState = FormWindowState.Normal;
					ShowInTaskbar = true;
					Visible = true;
					Show();
					break;
				case IndexerWindowState.Hidden:
					WindowState = FormWindowState.Minimized;
					ShowInTaskbar = false;
					Visible = false;
					break;
				}
				this.state = value;
			}
		}

		public bool NotifyWhenComplete
		{
			get
			{
				Debug.Assert(!this.InvokeRequired);
				return this.notifyWhenIndexComplete;
			}
			set
			{
				Debug.Assert(!this.InvokeRequired);
				this.notifyWhenIndexComplete = value;
			}
		}
		#endregion

		#region Construction / Destruction

		/// <summary>
		/// Order matters: the designer values must be saved before ResetStopped, which writes them
		/// back.
		/// </summary>
		public IndexerForm(Options options) : base()
		{
			// Globals
			Debug.Assert(!this.InvokeRequired);

			// Init
			InitializeComponent();

			this.options = options;
			options.Changed += new EventHandler(this.options_Changed);
			// Calls the handler directly so that automaticIndex and indexDirectory are filled
			// before any change event arrives; the handler ignores the event args.
			this.options_Changed(options, null);

			// Ensure we shut down any running indexers when the application exits
			UI.UICleanup.UICleanupObj.Cleanup += new UI.UICleanup.UICleanupHandler(this.UICleanup_Cleanup);

			// Save certain designer property values.
			// ResetStopped() will restore these,

			progressBar_designColor = progressBar.ForeColor;
			labelErrors_designColor = labelErrors.ForeColor;
			form_designText			= this.Text;
			heightPanelDetails		= panelDetails.Height;

			// Start off with detail-panel hidden
			Height = MinimumSize.Height;

			ResetStopped();

			// Automatic reindexes don't need user to press start.
			if (options.AutomaticIndex) labelProgress.Text = "Idle";
			else labelProgress.Text = "Press Start to begin...";

			// The designer starts with this box checked, so clearing it runs
			// checkBoxDetails_CheckedChanged and hides the details panel.
			checkBoxDetails.Checked = false;

			Hide();
			this.State = IndexerWindowState.Hidden;

			// A window handle must exist before any safe_ call, because SafeInvoke logs and drops
			// calls while the handle is missing. Hide alone does not guarantee one.
			if (!this.IsHandleCreated) this.CreateHandle();
			ResetStopped();
		}

		#endregion

		protected override void Dispose(bool disposing)	
		{
			// Blocks until a running worker has stopped, so no background work outlives the form.
			if (disposing && this.IsRunning && worker != null) 
			{
				// Terminate background indexer task
				worker.Stop();
				worker.Wait();
				worker = null;
			}
			base.Dispose(disposing);
		}

		#region Designer Code
		/// <summary>
		/// Designer-generated initialization
		/// </summary>
		private void InitializeComponent()
		{
			this.labelDocument = new System.Windows.Forms.Label();
			this.buttonStartStop = new System.Windows.Forms.Button();
			this.checkBoxRebuild = new System.Windows.Forms.CheckBox();
			this.checkBoxDetails = new System.Windows.Forms.CheckBox();
			this.textBoxInfo = new System.Windows.Forms.TextBox();
			this.labelPerformance = new System.Windows.Forms.Label();
			this.labelErrors = new System.Windows.Forms.Label();
			this.labelProgress = new System.Windows.Forms.Label();
			this.progressBar = new Rennonor.Forms.ProgressBarEx();
			this.progressBarTotal = new Rennonor.Forms.ProgressBarEx();
			this.panelHeader = new System.Windows.Forms.Panel();
			this.panelProgress = new System.Windows.Forms.Panel();
			this.panelControls = new System.Windows.Forms.Panel();
			this.panelDetails = new System.Windows.Forms.Panel();
			this.panelDetailsFooter = new System.Windows.Forms.Panel();
			this.panelHeader.SuspendLayout();
			this.panelProgress.SuspendLayout();
			this.panelControls.SuspendLayout();
			this.panelDetails.SuspendLayout();
			this.panelDetailsFooter.SuspendLayout();
			this.SuspendLayout();
			// 
			// labelDocument
			// 
			this.labelDocument.Dock = System.Windows.Forms.DockStyle.Left;
			this.labelDocument.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelDocument.Location = new System.Drawing.Point(0, 5);
			this.labelDocument.Name = "labelDocument";
			this.labelDocument.Size = new System.Drawing.Size(448, 23);
			this.labelDocument.TabIndex = 4;
			this.labelDocument.Text = "Item: 2003 Budget Review Memo";
			this.labelDocument.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// buttonStartStop
			// 
			this.buttonStartStop.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.buttonStartStop.Location = new System.Drawing.Point(472, 1);
			this.buttonStartStop.Name = "buttonStartStop";
			this.buttonStartStop.Size = new System.Drawing.Size(100, 30);
			this.buttonStartStop.TabIndex = 5;
			this.buttonStartStop.Text = "&Start";
			this.buttonStartStop.Click += new System.EventHandler(this.buttonStartStop_Click);
			// 
			// checkBoxRebuild
			// 
			this.checkBoxRebuild.Dock = System.Windows.Forms.DockStyle.Left;
			this.checkBoxRebuild.Location = new System.Drawing.Point(43, 1);
			this.checkBoxRebuild.Name = "checkBoxRebuild";
			this.checkBoxRebuild.Size = new System.Drawing.Size(173, 32);
			this.checkBoxRebuild.TabIndex = 6;
			this.checkBoxRebuild.Text = "&Rebuild from Scratch";
			// 
			// checkBoxDetails
			// 
			this.checkBoxDetails.Checked = true;
			this.checkBoxDetails.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxDetails.Dock = System.Windows.Forms.DockStyle.Left;
			this.checkBoxDetails.Location = new System.Drawing.Point(216, 1);
			this.checkBoxDetails.Name = "checkBoxDetails";
			this.checkBoxDetails.Size = new System.Drawing.Size(144, 32);
			this.checkBoxDetails.TabIndex = 7;
			this.checkBoxDetails.Text = "Show &Details...";
			this.checkBoxDetails.CheckedChanged += new System.EventHandler(this.checkBoxDetails_CheckedChanged);
			// 
			// textBoxInfo
			// 
			this.textBoxInfo.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxInfo.Location = new System.Drawing.Point(6, 5);
			this.textBoxInfo.Multiline = true;
			this.textBoxInfo.Name = "textBoxInfo";
			this.textBoxInfo.ReadOnly = true;
			this.textBoxInfo.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBoxInfo.Size = new System.Drawing.Size(566, 210);
			this.textBoxInfo.TabIndex = 8;
			this.textBoxInfo.Text = "";
			this.textBoxInfo.WordWrap = false;
			this.textBoxInfo.TextChanged += new System.EventHandler(this.detailBox_TextChanged);
			// 
			// labelPerformance
			// 
			this.labelPerformance.Dock = System.Windows.Forms.DockStyle.Right;
			this.labelPerformance.Location = new System.Drawing.Point(406, 5);
			this.labelPerformance.Name = "labelPerformance";
			this.labelPerformance.Size = new System.Drawing.Size(160, 23);
			this.labelPerformance.TabIndex = 9;
			this.labelPerformance.Text = "123/second";
			this.labelPerformance.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// labelErrors
			// 
			this.labelErrors.Dock = System.Windows.Forms.DockStyle.Right;
			this.labelErrors.Location = new System.Drawing.Point(-382, 0);
			this.labelErrors.Name = "labelErrors";
			this.labelErrors.Size = new System.Drawing.Size(954, 30);
			this.labelErrors.TabIndex = 12;
			this.labelErrors.Text = "2 errors";
			this.labelErrors.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.labelErrors.Click += new System.EventHandler(this.labelErrors_Click);
			// 
			// labelProgress
			// 
			this.labelProgress.Dock = System.Windows.Forms.DockStyle.Left;
			this.labelProgress.Location = new System.Drawing.Point(6, 0);
			this.labelProgress.Name = "labelProgress";
			this.labelProgress.Size = new System.Drawing.Size(1806, 30);
			this.labelProgress.TabIndex = 14;
			this.labelProgress.Text = "Indexing Archive (6 of 33), 12 minutes remaining";
			this.labelProgress.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// progressBar
			// 
			this.progressBar.BorderColor = System.Drawing.SystemColors.WindowFrame;
			this.progressBar.Dock = System.Windows.Forms.DockStyle.Top;
			this.progressBar.ForeColor = System.Drawing.Color.Chartreuse;
			this.progressBar.Location = new System.Drawing.Point(7, 1);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(564, 17);
			this.progressBar.TabIndex = 15;
			this.progressBar.Text = "progressBarEx1";
			this.progressBar.TextColor = System.Drawing.SystemColors.ControlText;
			// 
			// progressBarTotal
			// 
			this.progressBarTotal.BorderColor = System.Drawing.SystemColors.WindowFrame;
			this.progressBarTotal.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.progressBarTotal.ForeColor = System.Drawing.Color.Chartreuse;
			this.progressBarTotal.Location = new System.Drawing.Point(7, 22);
			this.progressBarTotal.Name = "progressBarTotal";
			this.progressBarTotal.Size = new System.Drawing.Size(564, 18);
			this.progressBarTotal.TabIndex = 16;
			this.progressBarTotal.Text = "progressBarEx2";
			this.progressBarTotal.TextColor = System.Drawing.SystemColors.ControlText;
			this.progressBarTotal.Visible = false;
			// 
			// panelHeader
			// 
			this.panelHeader.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this.labelProgress,
																					  this.labelErrors});
			this.panelHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelHeader.DockPadding.Left = 6;
			this.panelHeader.DockPadding.Right = 6;
			this.panelHeader.Location = new System.Drawing.Point(7, 0);
			this.panelHeader.Name = "panelHeader";
			this.panelHeader.Size = new System.Drawing.Size(578, 30);
			this.panelHeader.TabIndex = 17;
			// 
			// panelProgress
			// 
			this.panelProgress.Controls.AddRange(new System.Windows.Forms.Control[] {
																						this.progressBarTotal,
																						this.progressBar});
			this.panelProgress.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelProgress.DockPadding.Bottom = 1;
			this.panelProgress.DockPadding.Left = 7;
			this.panelProgress.DockPadding.Right = 7;
			this.panelProgress.DockPadding.Top = 1;
			this.panelProgress.Location = new System.Drawing.Point(7, 30);
			this.panelProgress.Name = "panelProgress";
			this.panelProgress.Size = new System.Drawing.Size(578, 41);
			this.panelProgress.TabIndex = 18;
			// 
			// panelControls
			// 
			this.panelControls.Controls.AddRange(new System.Windows.Forms.Control[] {
																						this.checkBoxDetails,
																						this.buttonStartStop,
																						this.checkBoxRebuild});
			this.panelControls.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelControls.DockPadding.Bottom = 1;
			this.panelControls.DockPadding.Left = 43;
			this.panelControls.DockPadding.Right = 7;
			this.panelControls.DockPadding.Top = 1;
			this.panelControls.Location = new System.Drawing.Point(7, 71);
			this.panelControls.Name = "panelControls";
			this.panelControls.Size = new System.Drawing.Size(578, 34);
			this.panelControls.TabIndex = 19;
			// 
			// panelDetails
			// 
			this.panelDetails.Controls.AddRange(new System.Windows.Forms.Control[] {
																					   this.textBoxInfo,
																					   this.panelDetailsFooter});
			this.panelDetails.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelDetails.DockPadding.Left = 6;
			this.panelDetails.DockPadding.Right = 6;
			this.panelDetails.DockPadding.Top = 5;
			this.panelDetails.Location = new System.Drawing.Point(7, 105);
			this.panelDetails.Name = "panelDetails";
			this.panelDetails.Size = new System.Drawing.Size(578, 243);
			this.panelDetails.TabIndex = 20;
			this.panelDetails.VisibleChanged += new System.EventHandler(this.panelDetails_VisibleChanged);
			// 
			// panelDetailsFooter
			// 
			this.panelDetailsFooter.Controls.AddRange(new System.Windows.Forms.Control[] {
																							 this.labelPerformance,
																							 this.labelDocument});
			this.panelDetailsFooter.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelDetailsFooter.DockPadding.Top = 5;
			this.panelDetailsFooter.Location = new System.Drawing.Point(6, 215);
			this.panelDetailsFooter.Name = "panelDetailsFooter";
			this.panelDetailsFooter.Size = new System.Drawing.Size(566, 28);
			this.panelDetailsFooter.TabIndex = 0;
			// 
			// IndexerForm
			// 
			this.AutoScale = false;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(592, 348);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.panelDetails,
																		  this.panelControls,
																		  this.panelProgress,
																		  this.panelHeader});
			this.DockPadding.Left = 7;
			this.DockPadding.Right = 7;
			this.MinimumSize = new System.Drawing.Size(480, 136);
			this.Name = "IndexerForm";
			this.Text = "{0} Indexer";
			this.Resize += new System.EventHandler(this.IndexerForm_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.IndexerForm_Closing);
			this.panelHeader.ResumeLayout(false);
			this.panelProgress.ResumeLayout(false);
			this.panelControls.ResumeLayout(false);
			this.panelDetails.ResumeLayout(false);
			this.panelDetailsFooter.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Public interface

		/// <summary>
		/// Starts indexing
		/// </summary>
		/// <param name="rebuild">Start a rebuild or incremental index</param>
		public void Start(bool rebuild)
		{
			Debug.Assert(!this.InvokeRequired);
			checkBoxRebuild.Checked = rebuild;
			// Passes false for the byuser flag because the caller is code, not the Start button.
			this.DoStart(false, rebuild);
		}
		#endregion

		#region Private / Protected

		/// <summary>
		/// Starts the indexer asynchronously
		/// </summary>
		private void DoStart(bool byuser, bool rebuild)
		{
			Debug.Assert(!this.InvokeRequired);

			// Reset big wad of text
			if (textBoxInfo.Text.Length > 65536)
				textBoxInfo.Text = "";

			// A second start while a run is active is only logged; the controls and the worker are
			// left as they are.
			if (!IsRunning) 
			{ 
				// Show progress info
				OnIndexStarted();
			
				buttonStartStop.Text      = "&Stop";
				buttonStartStop.Enabled   = true;			// yes, even if they're doing this automatically
				// While running, Escape presses Stop and Enter no longer starts a run;
				// ResetStopped swaps these back.
				this.AcceptButton 		  = null;
				this.CancelButton 		  = buttonStartStop;
				checkBoxRebuild.Enabled   = false;
				this.labelErrors.Text     = "";
				this.labelDocument.Text   = "";
				this.labelPerformance.Text= "";
				this.labelProgress.Text   = "";

				if (rebuild)
					this.textBoxInfo.Text += "[" + DateTime.Now + "] Starting Index Rebuild" + Environment.NewLine;
				else this.textBoxInfo.Text += "[" + DateTime.Now + "] Starting Index Update" + Environment.NewLine;
				// The label was cleared just above, so it ends up reading exactly
				// "Initializing...".
				labelProgress.Text += "Initializing...";

				// Force repaint
				Update();

				// Start indexing
				worker = new IndexWorker(this, options, rebuild);
				// Subscribes before the worker starts, so its completion cannot be raised before a
				// handler is attached.
				worker.Finished += new IndexWorker.FinishedEventHandler
					(worker_Finished);
				worker.Start(true);
			}
			else Log.Debug("Indexer is busy indexing, Start() ignored");

			// Runs whether or not a start happened, so the log stays scrolled to its newest line.
			MoveToListBoxBottom();
		}
		/// <summary>
		/// Works on textBoxInfo: it puts a zero-length selection at the end of the text and scrolls
		/// the caret into view.
		/// </summary>
		private void MoveToListBoxBottom()
		{
			// Scroll to the end of the list box
			this.textBoxInfo.SelectionStart  = this.textBoxInfo.Text.Length;
			this.textBoxInfo.SelectionLength = 0;
			this.textBoxInfo.ScrollToCaret();
		}

		/// <summary>
		/// Stop the indexer
		/// </summary>
		public void Stop()
		{
			Debug.Assert(!this.InvokeRequired);
			// Wait blocks the UI thread until the worker has stopped. worker_Finished is queued
			// with BeginInvoke, so it runs after this method returns and restores the button
			// through ResetStopped.
			if (this.IsRunning) 
			{
				buttonStartStop.Text    = "Stopping";
				buttonStartStop.Enabled = false;
				// The button is repainted at once because the UI thread cannot paint while it is
				// blocked in Wait.
				buttonStartStop.Update();

				this.textBoxInfo.Text += "[" + DateTime.Now + "] Stopping Index" + Environment.NewLine;
				worker.Stop();
				worker.Wait();
			}
			MoveToListBoxBottom();
		}

		private bool IsRunning
		{
			// True from worker creation until the worker reports IsStopped; worker_Finished then
			// sets worker to null.
			get { return worker != null && !worker.IsStopped; }
		}

		/// <summary>
		/// Restores user interface to stopped state
		/// </summary>
		private void ResetStopped()
		{
			this.Text				= form_designText;
			this.buttonStartStop.Text = "&Start";
			this.buttonStartStop.Enabled = true;

			// In the stopped state Enter presses Start and Escape does nothing.
			this.AcceptButton = this.buttonStartStop;
			this.CancelButton = null;

			this.labelDocument.Text    = "";
			this.labelPerformance.Text = "";
			this.labelErrors.Text	   = "";
			ResetProgressBars();

			checkBoxRebuild.Enabled   = true;
			// Raised last, so handlers see the controls already reset.
			OnIndexStopped();
		}

		private void OnIndexStarted()
		{
			if (IndexStarted != null) IndexStarted(this, null);
		}

		private void OnIndexStopped()
		{
			if (IndexStopped != null) IndexStopped(this, null);
		}

		private void NotifyIndexComplete()
		{
			// The flag is cleared even if a popup is already open, so one request produces at most
			// one popup.
			if (this.NotifyWhenComplete) 
			{
				if (notifyForm == null)
				{
					notifyForm = new IndexCompleteForm();
					notifyForm.ShowTime = -1;
					notifyForm.Show();
					notifyForm.Closed += new EventHandler(this.notifyForm_Closed);
				}

				this.NotifyWhenComplete = false;
			}
		}

		/// <summary>
		/// Resets both progress bars in Stopped state
		/// </summary>
		private void ResetProgressBars()
		{
			progressBar.Style   = Rennonor.Forms.ProgressStyle.Graphical;
			progressBar.Text	= "";
			progressBar.Value	= 0;
			// A Maximum of int.MaxValue keeps any Value written before StartSubProgressBar inside
			// the bar's range.
			progressBar.Maximum = int.MaxValue;
			progressBar.ForeColor = progressBar_designColor;

			progressBarTotal.Style   = Rennonor.Forms.ProgressStyle.Graphical;
			progressBarTotal.Text	= "";
			progressBarTotal.Value	= 0;
			progressBarTotal.Maximum	= int.MaxValue;
			progressBarTotal.ForeColor = progressBar_designColor;
			progressBarTotal.Visible	= false;
		}

		/// <summary>
		/// Starts both progress bars with the specified totals
		/// </summary>
		private void StartProgressBars(int max, bool hideTotalProgress)
		{
			progressBar.Value		= 0;
			progressBar.Maximum		= int.MaxValue;
			progressBarTotal.Value	= 0;
			// max is the number of steps for the whole run; the sub-bar keeps the int.MaxValue
			// range until StartSubProgressBar sets its own.
			progressBarTotal.Maximum	= max;
			progressBarTotal.Visible	= !hideTotalProgress;
		}

		/// <summary>
		/// Starts progress bar at the specified maximum
		/// </summary>
		private void StartSubProgressBar(int max, bool updateMode)
		{
			progressBar.Value		= 0;
			progressBar.Maximum		= max;
			// Fluid style when updateMode is true, Graphical otherwise.
			progressBar.Style		= updateMode ? 
										Rennonor.Forms.ProgressStyle.Fluid :
										Rennonor.Forms.ProgressStyle.Graphical;
		}

		/// <summary>
		/// Increments progress, updates labels
		/// </summary>
		private void IncrementProgress(int subProgress, int totalProgress)
		{
			// A value of -1 leaves that bar unchanged, so a caller can advance either bar alone.
			if (subProgress != -1)
			{
				progressBar.Value = subProgress;
				// The percentage is rounded down: Value 37 with Maximum 120 gives 30.83, so the
				// text is "30%"; the "##0" format still prints "0" for zero.
				double pct	= Math.Floor(100*(double)progressBar.Value/progressBar.Maximum);
				progressBar.Text = pct.ToString("##0") + "%";
			}
			if (totalProgress != -1)
			{
				progressBarTotal.Value = totalProgress;
				// Same rounding for the total bar, with " Complete" added, for example "50%
				// Complete" at 3 of 6.
				double pct		= Math.Floor(100*(double)progressBarTotal.Value/progressBarTotal.Maximum);
				progressBarTotal.Text = pct.ToString("##0") + "% Complete";
			}
		}
		#endregion
	
		#region SafeThreadCalls
		/// <summary>
		/// Each getter waits for the UI thread through a synchronous Invoke and returns the value
		/// read there. Each setter queues the write with BeginInvoke and returns at once.
		/// </summary>
		public string safe_form_Text 
		{
			get { return SafeGet(this); }
			set { SafeSet(this, value); }
		}
		public string safe_labelProgress_Text 
		{
			get { return SafeGet(this.labelProgress); }
			set { SafeSet(this.labelProgress, value); }
		}

		/// <summary>
		/// Queued even when called on the UI thread, so the popup appears after the current handler
		/// has finished.
		/// </summary>
		internal void safe_ShowIndexCompleteForm()
		{
			SafeInvoke(new MethodInvoker(this.NotifyIndexComplete), 
				new object[] {});
		}

		public void safe_IncrementProgress(int subProgress, int totalProgress)
		{
			SafeInvoke(new MethodInvokerIntInt(this.IncrementProgress), 
				new object[] {subProgress, totalProgress});
		}

		public void safe_StartProgressBars(int max, bool hide)
		{
			SafeInvoke(new MethodInvokerIntBool(this.StartProgressBars), 
				new object[] {max, hide});
		}

		public void safe_StartSubProgressBar(int max, bool update)
		{
			SafeInvoke(new MethodInvokerIntBool(this.StartSubProgressBar), 
				new object[] {max, update});
		}

		public string safe_textBoxInfo_Text
		{
			get { return SafeGet(this.textBoxInfo); }
			set { SafeSet(this.textBoxInfo, value); }
		}
		public string safe_labelDocument_Text
		{
			get { return SafeGet(this.labelDocument); }
			set { SafeSet(this.labelDocument, value); }
		}
		public string safe_labelPerformance_Text
		{
			get { return SafeGet(this.labelPerformance); }
			set { SafeSet(this.labelPerformance, value); }
		}
		public string safe_labelError_Text
		{
			get { return SafeGet(this.labelErrors); }
			set { SafeSet(this.labelErrors, value); }
		}
		public Color safe_labelError_ForeColor
		{
			get { return (Color)SafeGet(this.labelErrors, "ForeColor"); }
			set { SafeSet(this.labelErrors, "ForeColor", value); }
		}
		public bool safe_checkBoxDetails_Checked
		{
			get { return (bool)this.SafeGet(this.checkBoxDetails, "Checked"); }
			set { this.SafeSet(this.checkBoxDetails, "Checked", value); }
		}
		public IndexerWindowState safe_indexerWindowState
		{
			get { return (IndexerWindowState)this.SafeGet(this, "State"); }
			set { this.SafeSet(this, "State", value); }
		}
		/// <summary>
		/// Queues Start on the UI thread, where it checks the rebuild box and begins a run that is
		/// not marked as user-initiated.
		/// </summary>
		internal void safe_async_Start(bool rebuild)
		{
			SafeInvoke(new BoolInvoker(this.Start), 
				new object[] {rebuild});
		}
		/// <summary>
		/// Calls base.Show directly, so it does not run the State setter: the state field and the
		/// taskbar setting stay as they were.
		/// </summary>
		public void safe_Show()
		{
			SafeInvoke(new MethodInvoker(base.Show), 
				new object[] {});
		}

		
		internal void safe_ResetStopped()
		{
			SafeInvoke(new MethodInvoker(this.ResetStopped), 
				new object[] {});
		}

		#region SafeIndirection
		private string SafeGet(object obj)
		{
			return (string)SafeGet(obj, "Text");
		}

		private void SafeSet(object obj, string val)
		{
			SafeSet(obj, "Text", val);
		}

		/// <summary>
		/// Synchronous, so the caller blocks until the UI thread has read the property.
		/// </summary>
		private object SafeGet(object obj, string property)
		{
			return SafeInvoke(false, new GetHandler(this.Get), 
				new object[] {obj, property});
		}

		private void SafeSet(object obj, string property, object val)
		{
			SafeInvoke(new SetHandler(this.Set), 
				new object[] {obj, property, val});
		}

		/// <summary>
		/// Looks up a public property by name on the object's runtime type. It throws
		/// TargetException when the property is missing or cannot be read.
		/// </summary>
		private object Get(object obj, string property)
		{
			// Use reflection to get property
			PropertyInfo p = obj.GetType().GetProperty(property);
			if (p == null) 
				throw(new System.Reflection.TargetException
					("cannot find gettable public property " + property));
			if (!p.CanRead)
				throw(new System.Reflection.TargetException
					("cannot read from public property " + property));

			return p.GetValue(obj, null);
		}

		/// <summary>
		/// Counterpart of Get, so writing "State" through it runs the State setter with its show
		/// and hide logic.
		/// </summary>
		private void Set(object obj, string property, object val)
		{
			// Use reflection to set property
			PropertyInfo p = obj.GetType().GetProperty(property);
			if (p == null) 
				throw(new System.Reflection.TargetException
					("cannot find settable public property " + property));
			if (!p.CanWrite)
				throw(new System.Reflection.TargetException
					("cannot write to public property " + property));

			p.SetValue(obj, val, null);
		}

		/// <summary>
		/// Without a handle the call is logged and dropped, and null is returned. The async path
		/// returns null at once; the sync path returns the delegate's result.
		/// </summary>
		private object SafeInvoke(bool async, Delegate method, object[] args)
		{
			if (!this.IsHandleCreated) 
			{
				Log.Error("Handle not Created for Indexer form {0}", method.Method.Name);

				return null;
			}
			
			if (async) this.BeginInvoke(method, args);
			else return Invoke(method, args);

			return null;
		}
		private object SafeInvoke(Delegate method, object[] args)
		{
			// Asynchronous by default; only SafeGet asks for a synchronous call.
			return SafeInvoke(true, method, args);
		}
		#endregion
		#endregion

		#region Event handlers
		private void buttonStartStop_Click(object sender, System.EventArgs e)
		{
			// Exceptions from starting or stopping are shown in a BugBox instead of escaping the
			// click handler.
			try
			{
				if (this.IsRunning) 
				{
					this.Stop();
				}
				else 
				{
					this.DoStart(true, checkBoxRebuild.Checked);
				}
			}
			catch (Exception exc)
			{
				BugBox.Show(exc, "Caught unhandled Exception in IndexerForm.Start");
			}
		}

		private void checkBoxDetails_CheckedChanged(object sender, System.EventArgs e)
		{
			panelDetails.Visible = checkBoxDetails.Checked;
		}

		private void labelErrors_Click(object sender, System.EventArgs e)
		{
			// Clicking the error count opens the details panel so the log becomes visible.
			checkBoxDetails.Checked = true;
		}

		private void detailBox_TextChanged(object sender, System.EventArgs e)
		{
			this.MoveToListBoxBottom();
		}

		private void IndexerForm_Resize(object sender, System.EventArgs e)
		{
			// Minimising goes through the Hidden state, which also takes the window out of the
			// taskbar.
			if (this.WindowState == FormWindowState.Minimized) 
				this.State = IndexerWindowState.Hidden;
		}

		private void IndexerForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// With automatic indexing on, closing always just hides the window, whether or not a
			// run is active.
			if (this.automaticIndex)
			{
				// Just hide the window. Don't actually close it.
				e.Cancel = true;
				this.State = IndexerWindowState.Hidden;
			}
			else
			{
				// Allow user to prevent closing, if operation in progress.

				if (this.IsRunning)
				{
					// Only reached while a run is active; if no run is active, the close goes
					// ahead.
					switch (MessageBox.Show(this, "You have not finished indexing.  Do you want to continue indexing in the background?", 
						"Indexer Busy", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, 
						MessageBoxDefaultButton.Button2))
					{
					case DialogResult.Yes:			// Hide, then set flag to prevent window close
						State = IndexerWindowState.Hidden;
						e.Cancel = true;
						break;
					case DialogResult.No:			// Stop running operation, then hide
						this.Stop();
						this.State = IndexerWindowState.Hidden;
						e.Cancel  = true;
						break;
					case DialogResult.Cancel:
						break;
					default:
						return;
					}
					// Yes, No and Cancel all leave the close cancelled; they differ only in
					// whether the window hides and whether the run stops.
					e.Cancel = true;				
				}
			}
		}

		private void panelDetails_VisibleChanged(object sender, EventArgs e)
		{
			// With the designer's 243 and the minimum height of 136, showing the panel makes the
			// form at least 379 tall; hiding it takes 243 off the current height.
			if (panelDetails.Visible) Height = Math.Max(Height, MinimumSize.Height + heightPanelDetails);
			else Height -= heightPanelDetails;
		}

		// Indexing complete
		private void worker_Finished(object sender, IndexWorker.FinishedEventArgs e)
		{
			// Raised on the worker's thread: the handler is queued onto the UI thread, where it
			// reads the controls and clears worker, without waiting for a UI thread that may be
			// waiting for the worker in Stop.
			if (this.InvokeRequired)
			{
				// Posts the same handler to the UI thread and returns, so the body below runs only
				// once, on that thread.
				SafeInvoke(new IndexWorker.FinishedEventHandler(this.worker_Finished), 
					new object[] {sender, e});
				return;
			}

			bool exceptionThrown = false;

			// ResetStopped, which also raises IndexStopped, is queued once per run.
			safe_ResetStopped();
			// Unchecked so that the next manual start is incremental unless the user asks for a
			// rebuild again.
			checkBoxRebuild.Checked = false;

			// The window is shown (queued) whenever there were errors. A fatal exception also
			// replaces the progress text.
			if (e.TotalErrors > 0)
			{
				safe_indexerWindowState = IndexerWindowState.Normal;
				if (e.Exception != null)
				{
					string msg = "Fatal error while indexing.  Indexing stopped.";
					safe_labelProgress_Text = msg;

					FeedbackReport rep = new FeedbackReport(e.Exception, 
						"Fatal indexing error", "indexing errors");
					rep.AddObject("IndexingException", e);
					rep.AddObject("IndexingErrors", textBoxInfo.Text);
					rep.Send();
					// Stops the general feedback report below from being sent as well, so a fatal
					// run sends exactly one report.
					exceptionThrown = true;
				}
			}
			else safe_labelProgress_Text = "Finished";

			if (!exceptionThrown)
				if (e.TotalErrors > 0 || e.TotalWarnings > 0)   // send error reports
				{
					safe_indexerWindowState = IndexerWindowState.Normal;
					
					FeedbackReport rep = new FeedbackReport(e.Exception, 
						String.Format("Indexing Feedback ({0} errors/{1} warnings)", 
							e.TotalErrors, e.TotalWarnings), "indexing errors");
					rep.AddObject("IndexingErrorCounts", e.ToString());
					rep.AddObject("IndexingErrors", textBoxInfo.Text);
					rep.Send();
				}

			// Shows the popup only if NotifyWhenComplete is set when the queued call runs.
			this.safe_ShowIndexCompleteForm();

			// After this, IsRunning is false and the next Start creates a new worker.
			worker = null;
		}

		private void options_Changed(object sender, EventArgs e)
		{
			// The sender must be an Options instance, because the cast throws otherwise.
			// automaticIndex is read later by the Closing handler.
			Options options = (Options)sender;
			this.options = options;

			automaticIndex = options.AutomaticIndex;
			indexDirectory = options.DataPath("Index");
		}

		private void UICleanup_Cleanup()
		{
			// Stops and waits for an active run before the application exits.
			if (this.IsRunning) this.Stop();
		}

		private void notifyForm_Closed(object sender, EventArgs e)
		{
			notifyForm = null;
		}

		#endregion

		#region Delegates

		// Used by SafeInvoke()
		delegate void BoolInvoker(bool arg);
		/// <summary>
		/// The delegate signatures match Set, Get, IncrementProgress and
		/// StartProgressBars/StartSubProgressBar, so Invoke and BeginInvoke can pass the object[]
		/// arguments straight through.
		/// </summary>
		delegate void SetHandler(object obj, string property, object val);
		delegate object GetHandler(object obj, string property);
		delegate void MethodInvokerIntInt(int arg1, int arg2);
		delegate void MethodInvokerIntBool(int arg1, bool arg2);

		#endregion
	}
}
