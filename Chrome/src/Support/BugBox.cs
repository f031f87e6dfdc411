using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

using Rennonor.Diagnostics;

namespace Chrome.Support
{
	/// <summary>
	/// A little class for handling exceptions.  It displays a 
	/// message box telling the user what happened, asks if the user minds if we
	/// send a bug report, and if they agree it calls 
	/// BugReport.Send() to do the sending after the user has a chance to review the
	/// contents.
	/// </summary>
	public sealed class BugBox
	{
		private static int nesting = 0;

		public static void Show(Exception e)
		{
			string message = String.Format("I'm sorry, but a serious program error ({0}) occurred.", e.Message);
			string subject = e.GetType().Name;
			DoShow(message, subject, e, new object[] {});
		}

		public static void Show(Exception e, object[] attachments)
		{
			DoShow(String.Format("I'm sorry, but a serious program error ({0}) occurred.", e.Message), e.GetType().Name, e, attachments);
		}

		public static void Show(Exception e, string message)
		{
			DoShow(message, e.Message, e, new object[] {});
		}

		public static void Show(Exception e, string message, object[] attachments)
		{
			DoShow(message, e.Message, e, attachments);
		}

		public static void Show(string message)
		{
			// Without an exception the message doubles as the subject, and the hash covers only
			// the caller's namespace and method.
			DoShow(message, message, null, new object[] {});
		}

		public static void Show(string message, object[] attachments)
		{
			DoShow(message, message, null, attachments);
		}
	
		private static void DoShow(string message, string subject, Exception exception, IList attachments)
		{
			// Re-entry guard: a second call while a dialog or report is in progress is dropped
			// silently. The increment happens either way, so the early return must undo it.
			if (nesting++ > 0) {
				nesting--;
				return;
			}

			try {
				// attempt to create a little name for where the user can go to look up this 
				// error later
				StackTrace t = new StackTrace(2);
				// Frame 0 of a trace that skips two frames is the caller of the public Show
				// overload, so the code that reported the error is what gets hashed, not this
				// class.
				StackFrame f = t.GetFrame(0);
				MethodBase mb = f.GetMethod();
				string callerNamespace = mb.DeclaringType.Namespace;
				string callerMethod = mb.Name;
				// Same namespace, method and exception type give the same hash, which is logged in
				// hex as [H:...] and passed to BugReport.Send. String.GetHashCode is not stable
				// across runtimes, so the value only matches within one platform.
				int hash = (callerNamespace.GetHashCode() ^ callerMethod.GetHashCode());

				if (exception != null) {
					hash ^= exception.GetType().Name.GetHashCode();
				}

				subject = StackUtil.GetCaller(2) + ": " + subject;

				Log.Error("*****");
				Log.Error("***** BUG: {0} [H:{1:X}]", subject, hash);
			
				if (exception != null) {
					Log.Error(exception);
				}

				foreach (object attachment in attachments) {
					Log.Error("{0}: {1}", attachment.GetType().Name, attachment.ToString());
				}
			
				// ask the user to maybe send a bug
				DialogResult dr = MessageBox.Show(message + "\n\nWould you like to send a bug report (don't worry: you will be able to review all contents before the report is sent)?", "Program Error", MessageBoxButtons.YesNo, MessageBoxIcon.Error);

				if (dr == DialogResult.Yes) {
					// note that we do this (more-or-less) inline, and in the one
					// exception handler on our stack, to try to minimize the risk of
					// requesting that a bug be sent while we ourselves crash
					Log.Debug("User elected to submit a bug");
					Rennonor.Diagnostics.BugReport.Send(hash, subject, attachments);
				} else {
					Log.Debug("User declined to submit a bug");
				}
			} catch (Exception error) {
				Log.Error(error, "******** Exception inside BugBox");
				MessageBox.Show("Cannot create a bug report at this time: " + error.Message, "Error submitting bug", MessageBoxButtons.OK, MessageBoxIcon.Error);
			} finally {
				// Runs on every path, including a failed report, so later errors can still open
				// the dialog.
				nesting--;
			}
		}

		private BugBox()
		{
		}
	}
}
