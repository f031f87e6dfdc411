/*
 * Builds a fixed dialog that asks whether to send a feedback report and remembers a "don't ask
 * again" choice. The buttons only set DialogResult; the events are raised once the form has
 * closed, in OnClosed, so subscribers act after it is gone.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Chrome.UI;

namespace Chrome.Support
{
	/// <summary>
	/// Asks whether to send a feedback report: Send raises SendReport; with "Don't ask me again"
	/// ticked, closing raises DontAskBugAgain as well.
	/// </summary>
	public class FeedbackReportBox : ChromeForm
	{
		public event EventHandler SendReport;
		public event EventHandler DontAskBugAgain;

		private Label labelMessage = new Label();
		private CheckBox checkBoxDontAsk = new CheckBox();
		private Button buttonSend = new Button();
		private Button buttonCancel = new Button();

		public FeedbackReportBox(string title, string message)
		{
			Text = title;
			// The message is placed straight after "There were", so the caller passes a plural
			// phrase.
			labelMessage.Text = string.Format("There were {0}. Would you like to send a report about them, to help improve the program? You will be able to review all contents before the report is sent.", message);
			labelMessage.SetBounds(12, 12, 336, 64);
			checkBoxDontAsk.Text = "Don't ask me again about this";
			checkBoxDontAsk.SetBounds(12, 80, 336, 24);
			buttonSend.Text = "&Send Report";
			buttonSend.SetBounds(172, 112, 88, 26);
			buttonSend.DialogResult = DialogResult.OK;
			buttonCancel.Text = "&Don't Send";
			buttonCancel.SetBounds(268, 112, 80, 26);
			buttonCancel.DialogResult = DialogResult.Cancel;
			Controls.AddRange(new Control[] { labelMessage, checkBoxDontAsk, buttonSend, buttonCancel });
			AcceptButton = buttonSend;
			CancelButton = buttonCancel;
			ClientSize = new Size(360, 150);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
		}

		/// <summary>
		/// DontAskBugAgain fires whichever button closed the form, and it fires before SendReport.
		/// Enter gives OK through AcceptButton; Escape and the close box do not give OK, so no
		/// report is sent.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			if (checkBoxDontAsk.Checked && DontAskBugAgain != null)
				DontAskBugAgain(this, EventArgs.Empty);
			if (DialogResult == DialogResult.OK && SendReport != null)
				SendReport(this, EventArgs.Empty);
		}
	}
}
