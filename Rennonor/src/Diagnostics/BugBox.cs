/*
 * Shows a modal error box for a failure, logs it, and offers to send a bug report when a report
 * transmitter is registered. The overloads build a BugReport holding the message, any exception
 * and a captured stack, then all pass to Show(title, body, report). That method blocks re-entry
 * with a static flag and sends only when the user answers Yes.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization.Formatters.Soap;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Rennonor.Diagnostics 
{
	public sealed class BugBox 
	{
		private BugBox() {}

        /// <summary>
        /// Set while a dialog is up; a nested Show call made meanwhile returns at once without
        /// logging or showing anything.
        /// </summary>
        private static bool showing = false;

        public static void Show(string title, string message)
        {
            var report = new BugReport(title);
            report.Body = message;
            report.AddObject("StackTrace", StackUtil.GetStack(1));

            Show(title, message, report);
        }

        public static void Show(Exception e)
        {
            var type = e.GetType().Name;
            // For example, a NullReferenceException thrown in Load gives "(NullReferenceException
            // in Load)"; with no TargetSite the method reads "?".
            var msg = String.Format("I'm sorry, but a serious program error ({0} in {1}) has occurred.", 
                type, e.TargetSite == null ? "?" : e.TargetSite.Name);
            Show("Serious Error", msg, MakeReport( e, msg ));
        }

        public static void Show(Exception e, string message)
        {
            Show("Serious Error", message, MakeReport( e, message ));
        }

        public static void Show(string title, string body, Report report)
        {
            if (showing)
                return;

            try
            {
                showing = true;

                Log.Error(title + ": " + body);

                // The Yes/No prompt appears only when a report exists and some handler is attached
                // to Report.Transmit; otherwise the box has just OK.
                bool bSendable = (report != null && Report.IsSendable);
                if (bSendable)
                    body += "\n\nWould you like to send a bug report (don't worry: you will be able to review all contents before the report is sent)?";
        
                DialogResult result = MessageBox.Show(body, title, bSendable ? MessageBoxButtons.YesNo : MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (result == DialogResult.Yes && bSendable)
                {
                    report.Send();
                    Log.Error("Bug Report sent");
                }
                else
                    Log.Error("Bug Report not sent");
            }
            finally
            {
                // Reset in finally so a throwing Send or MessageBox does not leave every later
                // call suppressed.
                showing = false;
            }
        }

        private static BugReport MakeReport(Exception e, string message)
        {
            var bugRep = new BugReport(e.GetType().Name);
            bugRep.Body = message;
            bugRep.AddObject("Exception", e);
            // Passes 2 where Show(title, message) passes 1; this helper is called from a Show
            // overload, one frame deeper.
            bugRep.AddObject("StackTrace", StackUtil.GetStack(2));
            return bugRep;
        }
	}
}
