using Microsoft.Office.Interop;
using Outlook = Microsoft.Office.Interop.Outlook;

using System;
using System.Collections;

using Rennonor.Diagnostics;

namespace JalveTix.Objects
{
	public class MailItem
	{
		#region SendMapi
		/// <summary>
		/// Send a mail message without user interaction
		/// </summary>
		/// <param name="To">To recipients</param>
		/// <param name="Subject">"Subject of the message"</param>
		/// <param name="Body">"Body of the message"</param>
		/// <returns>false; the outcome of sending is not reported</returns>
        public static bool SendMapi(ApplicationObject olApp, string To, string Subject, string Body, ICollection Attachments)
		{
            try
            {
                MapiLib.MapiSession mapisession = MapiLib.MapiSession.CurrentSession;
                MapiLib.MapiMail mapimail = mapisession.CreateMessage();

                mapimail.To = To;
                mapimail.Subject = Subject;
                mapimail.Body = Body;

                mapimail.Send();

            }
            catch (Exception ex)
            {
                Log.Debug("SendMail MAPI failure: " + ex.ToString());
            }
            // Always returns false, even when sending succeeded.
            return false;
        }
		#endregion

        #region Send
        /// <summary>
        /// Send a mail message using Outlook's Interactive Interface
        /// </summary>
        /// <param name="To">To recipients</param>
        /// <param name="Subject">"Subject of the message"</param>
        /// <param name="Body">"Body of the message"</param>
        /// <returns>true if successful, false if not</returns>
        public static bool SendInteractive(ApplicationObject olApp, string To, string Subject, string Body, string Categories, ICollection Attachments)
		{
			Log.Debug("Sending interactive mail: {0}", Subject);
            Outlook.MailItem MailItem = olApp.CreateMailItem();
			if (MailItem != null )
			{
				MailItem.Subject = Subject;
				MailItem.Body = Body;
				MailItem.To = To;
			    MailItem.Categories = Categories;
                if (Attachments != null)
                {
                    foreach (string att in Attachments)
                    {
                        // Each attachment path is added on its own. Any path that fails is skipped
                        // silently, so the rest are still attached.
                        try
                        {
                            MailItem.Attachments.Add(att, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                        }
                        catch
                        {
                        }
                    }
                }
                MailItem.Display(false);
				MailItem = null;
				// True means the draft was shown, not that the mail was sent.
				return true;
			}
			return false;
		}
        #endregion
    }
}
