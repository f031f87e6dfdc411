/*
 * Borderless, topmost popup that sits just inside the bottom-right corner of the primary screen's
 * work area. Reveal shows it and starts timerDisplay for a given duration, or for ShowTime.
 * OnVisibleChanged also starts the timer with ShowTime when the form is shown some other way. Each
 * tick hides the form unless the mouse is over it. Conceal hides it and stops the timer, and the
 * close picture closes it.
 */
namespace Rennonor.Forms {
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using Rennonor.Diagnostics;
	using Rennonor.Win32;

	/// <summary>
	/// Summary description for NotifyForm.
	/// </summary>
	public class NotifyForm : System.Windows.Forms.Form {
		protected System.Windows.Forms.Panel panelHeader;
		protected System.Windows.Forms.PictureBox pictureBoxClose;
		private System.Windows.Forms.Timer timerDisplay;
		private System.ComponentModel.IContainer components;

		#region public NotifyForm() ...
		public NotifyForm() {
			FPU.Fix();

			// Required for Win Form Designer support
			InitializeComponent();
			// A failure to create the window handle here is logged and not thrown.
			TryCreateHandle();

			// Anything else you need in the constructor follows here.
			timerDisplay.Tick += new EventHandler(TimerDisplay_Tick);
		}
		#endregion

		/// <summary>
		/// Milliseconds Reveal() shows the form for; 0 shows it until Conceal or close.
		/// </summary>
		public int ShowTime = 0;

		public void Reveal() {
			// ShowTime 0 maps to TimeSpan.MaxValue, which Reveal treats as no timeout.
			Reveal(ShowTime > 0 ? TimeSpan.FromMilliseconds(ShowTime) : TimeSpan.MaxValue);
		}

		#region public void Reveal(TimeSpan displayDuration) ...
		public void Reveal(TimeSpan displayDuration) {
			base.Show();
			if (displayDuration < TimeSpan.MaxValue) {
				// Rounds to whole milliseconds; for example, 2.5 seconds gives 2500. Show has
				// already run OnVisibleChanged, so this replaces any ShowTime interval it set.
				timerDisplay.Interval = (int)Math.Round(displayDuration.TotalMilliseconds,0);
				timerDisplay.Start();
			} else
				timerDisplay.Stop();
		}
		#endregion
		
		#region public void Conceal...
		public void Conceal() {
			base.Hide();
			// Stopping the timer lets a later plain Show start it fresh in OnVisibleChanged, which
			// only starts a stopped timer.
			timerDisplay.Stop();
		}
		#endregion

		#region protected override void SetVisibleCore(bool value) ...
		protected override void SetVisibleCore(bool value) {
			try {
				// Exceptions from showing or hiding are logged with the handle and visibility
				// state, then dropped.
				base.SetVisibleCore (value);
			}
			catch (Exception ex) {
				// observed this in debugger. 
				// IsHandleCreated=True, Visible=f, WindowState=Normal but the window was actually hidden 

				Log.Error(ex, "NotifyForm ignoring exception in SetVisibleCore");
				Log.Error("IsHandleCreated={0}, Visible={1}, WindowState={2}", IsHandleCreated, Visible, WindowState);
			}
		}
		#endregion

		/// <summary>
		/// Get creation properties for new window.
		/// 0x00000080 = WS_EX_TOOLWINDOW 
		/// 0x00400000 = WS_DLGFRAME 
		/// </summary>
		protected override CreateParams CreateParams {
			get {
				CreateParams cp = base.CreateParams;
				cp.ExStyle |= 0x00000080;
				cp.Style	|= 0x00400000;
				return cp;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region protected override void OnSizeChanged(EventArgs e) 
		protected override void OnSizeChanged(EventArgs e) {
			// Repositioned before the base handler runs, so a growing form stays anchored to the
			// bottom-right corner.
			AdjustPosition();
			base.OnSizeChanged (e);
		}
		#endregion

		#region protected override void OnVisibleChanged(...)
		protected override void OnVisibleChanged(EventArgs e) {
			AdjustPosition();
			// Shown without Reveal, the form still goes after ShowTime.
			if (Visible && ShowTime > 0 && !timerDisplay.Enabled) {
				timerDisplay.Interval = ShowTime;
				timerDisplay.Start();
			}
			base.OnVisibleChanged (e);
		}
		#endregion

		#region private void pictureBoxClose_Click(...)
		private void pictureBoxClose_Click(object sender, EventArgs e) {
			base.Close();
		}
		#endregion
		private void TimerDisplay_Tick(object sender, EventArgs e) {
			// While the mouse is over the form it stays up and is checked again on the next tick.
			if (!Bounds.Contains(Control.MousePosition)) {
				timerDisplay.Stop();
				// Hides without closing, so the form can be revealed again.
				Visible = false;
			}
		}
		#region private void AdjustPosition()...
		private void AdjustPosition() {
			if (Visible && !DesignMode) {
				// The work area excludes the taskbar. Example: right 1920 and bottom 1040 with a
				// 154x114 form give Left 1765 and Top 925.
				System.Drawing.Rectangle rcWorkArea = System.Windows.Forms.Screen.GetWorkingArea(System.Windows.Forms.Screen.PrimaryScreen.Bounds);
				// Restore window to just inside the taskbar.
				Left = rcWorkArea.Right - Width - 1;
				Top = rcWorkArea.Bottom - Height - 1;
			}
		}
		#endregion
		private void TryCreateHandle() {
			if (!IsHandleCreated) {
				try {
					CreateHandle();
				}
				catch (Exception ex) {
					Log.Error(ex, "Ignoring exception on NotifyForm CreateHandle()");
				}
			}
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(NotifyForm));
			this.components = new System.ComponentModel.Container();
			this.timerDisplay = new System.Windows.Forms.Timer(this.components);
			this.panelHeader = new System.Windows.Forms.Panel();
			this.pictureBoxClose = new System.Windows.Forms.PictureBox();
			this.panelHeader.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelHeader
			// 
			this.panelHeader.BackColor = System.Drawing.Color.Transparent;
			this.panelHeader.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this.pictureBoxClose});
			this.panelHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelHeader.Location = new System.Drawing.Point(5, 5);
			this.panelHeader.Name = "panelHeader";
			this.panelHeader.Size = new System.Drawing.Size(144, 18);
			this.panelHeader.TabIndex = 0;
			// 
			// pictureBoxClose
			// 
			this.pictureBoxClose.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxClose.Dock = System.Windows.Forms.DockStyle.Right;
			this.pictureBoxClose.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxClose.Image")));
			this.pictureBoxClose.Location = new System.Drawing.Point(128, 0);
			this.pictureBoxClose.Name = "pictureBoxClose";
			this.pictureBoxClose.Size = new System.Drawing.Size(16, 16);
			this.pictureBoxClose.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pictureBoxClose.TabIndex = 1;
			this.pictureBoxClose.TabStop = false;
			this.pictureBoxClose.Click += new System.EventHandler(this.pictureBoxClose_Click);
			// 
			// NotifyForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(154, 114);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.panelHeader});
			this.DockPadding.All = 5;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NotifyForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "NotifyForm";
			this.TopMost = true;
			this.panelHeader.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
