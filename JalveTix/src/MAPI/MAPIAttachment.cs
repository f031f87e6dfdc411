/*
 * Wraps a MapiLib attachment as an IAttachment, passing name, file name, extension and body
 * straight through; construction can read the body early.
 */
using Rennonor.Diagnostics;
using JalveTix.Objects;
using MapiLib;

namespace JalveTix.MAPI
{
    public class MAPIAttachment : IAttachment
	{
        private MapiAttachment m_attachment;

        public static bool PrefetchBodies = false;

		public MAPIAttachment(MapiAttachment attachment)
		{
			m_attachment = attachment;
            PreFetchText();
		}

        public void PreFetchText()
        {
            try
            {
                // Runs only when the static PrefetchBodies flag is set and discards the value; any
                // exception is swallowed, so construction cannot fail here.
                if (PrefetchBodies)
                {
                    string body = m_attachment.Body;
                }
            }
            catch { }
        }

		public string DisplayName
		{
			get { return m_attachment.Name; }
		}

		public string FileName
		{
			get { return m_attachment.Filename; }
		}

		public string Extension
		{
			get { return m_attachment.Extension; }
		}

		public string Body
		{
			get { return m_attachment.Body; }
		}
	}
}
