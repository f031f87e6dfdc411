using Rennonor.Diagnostics;

using System;
using System.Reflection;
using System.Windows.Forms;
 using Outlook = Microsoft.Office.Interop.Outlook;

namespace JalveTix
{
	/// <summary>
	/// Startup checks run before the add-in loads. When Run returns false, Error holds a message
	/// the user can act on.
	/// </summary>
	public class SelfTest
	{
        private string errorString;

		public SelfTest()
		{
		}

        public bool Run()
        {
            bool success = true;
            if (success)
                success = CheckOutlookInterop();
            return success;
        }

        /// <summary>
        /// User fixable error string
        /// </summary>
        public string Error
        {
			get { return errorString; }
		}

        /// <summary>
		/// Outlook 10 has a bit of a conflict in its Outlook.Interop assembly. This 
		/// causes the outlook plugins that use the Outlook Model rather than the add-in
		/// model to break.
		/// </summary>
		/// <returns>true if all is well, false if not</returns>
        private bool CheckOutlookInterop()
        {
            // The first loaded assembly with this short name decides the outcome. Anything other
            // than exactly this full name, including a different version or key token, fails the
            // check.
            try
            {
                string interopName = "Microsoft.Office.Interop.Outlook";
                string expectedFullName = "Microsoft.Office.Interop.Outlook, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35";

                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                foreach (Assembly assembly in assemblies)
                {
                    string shortname = assembly.FullName.Split(',')[0];
                    if (shortname == interopName)
                    {
                        if (assembly.FullName != expectedFullName)
                        {
                            errorString = "Sorry!!  It looks like another Outlook Plugin has installed an unofficial version of the Outlook libraries which breaks Lookout.  Lookout will not be able to load. For more information, see this link:  http://forums.example/topic.asp?TOPIC_ID=10";
                            return false;
                        }
                        else
                            return true;
                    }
                }
            }
            catch (System.Exception)
            {
            }
            // Errors while scanning, or having no interop assembly loaded at all, count as a pass.
            return true;

        }
	}
}
