/*
 * Shows a feedback dialog for a reported exception, from which the user can send the report or
 * stop being asked about it. Send skips the dialog when the report's Id is already in the
 * seen-reports file or when feedback reporting is off in the options. The dialog's events then
 * call BugReport.Send or Suppress.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms;

using Rennonor.Diagnostics;

namespace Chrome.Support
{
	/// <summary>
	/// A specialization of the BugReport handling class specifically for feedback reports.
	/// </summary>
	public class FeedbackReport : BugReport
	{
		static private string m_seenReportsFile;
		private string	m_message;
		private System.Exception	m_exception;
		private ReportList m_seenReports;

		public FeedbackReport( System.Exception e, string title, string message ) : base( title )
		{
			m_exception = e;
			m_message = message;
			m_seenReports = new ReportList(SeenReportsFile);
		}

		static public string SeenReportsFile
		{
			get 
			{
				// An unset or empty path falls back to seenreports.xml in the local app data
				// directory. The field is static, so the value applies to every instance created
				// afterward.
				if (m_seenReportsFile == null || m_seenReportsFile == String.Empty)
				{
					m_seenReportsFile = Path.Combine(AddIn.Me.Info.LocalAppDataDirectory, 
						"seenreports.xml");
				}
				return m_seenReportsFile; 
			}
			set { m_seenReportsFile = value; }
		}

		public void Send()
		{
			if ( IsSuppressed() )
				return;
			
			// Show the ReportBox dialog.	
			FeedbackReportBox myReportBox = new FeedbackReportBox( Title, m_message );
			myReportBox.SendReport += new System.EventHandler( myReportBox_SendReport );
			myReportBox.DontAskBugAgain += new System.EventHandler( myReportBox_DontAskBugAgain );
			myReportBox.ShowDialog();
			// A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
			myReportBox.Dispose();
		}

		public bool IsSuppressed()
		{
			// The list is reloaded on each check, so Ids added by other instances are seen.
			m_seenReports.Load();

			// Check if the report exists in the seenReports
			if ( m_seenReports.Contains( Id ) )
				return true;
            
			// Look in the options controlling what we send
			if ( AddIn.Me != null && AddIn.Me.Options.ReportFeedback == false)
				return true;

			return false;
		}

		public void Suppress()
		{
			m_seenReports.Load();
			m_seenReports.Add( Id );
			m_seenReports.Save();
		}

		private string Id
		{
			get
			{
				// The Id is the exception's full ToString text, stack trace included. Every report
				// without an exception shares "unknown", so suppressing one of them suppresses
				// them all.
				if (m_exception != null)
					return m_exception.ToString();
				return "unknown";
			}
		}

		private void myReportBox_SendReport(object sender, System.EventArgs e)
		{
			base.Send();
		}

		private void myReportBox_DontAskBugAgain(object sender, System.EventArgs e)
		{
			Suppress();
		}
	}
}
