using System.IO;
using System.Reflection;
using System.Diagnostics;

using Rennonor.Runtime;

using Chrome.Configuration;

namespace Chrome
{
	public class PatchLogic : IPatchable
	{
		public override void BeforePatchStarted()
		{
			// Don't need to do anything.
		}

		public override void AfterPatchStarted()
		{
			// Clean up redemption.dll
			try
			{
				// The add-in's own folder: invoked through reflection, the calling assembly is not
				// the add-in's.
				Assembly calling = Assembly.GetExecutingAssembly();
				string dir = Path.GetDirectoryName(calling.Location);
                string redemptionFullPath = Path.Combine(dir, "redemption.dll");

                // The DLL is silently unregistered first, and only then deleted. Waiting for
                // regsvr32 to exit keeps the delete from running while the file is still in use.
                if (File.Exists(redemptionFullPath))
                {
                    ProcessStartInfo startInf = new ProcessStartInfo();
                    startInf.FileName = "regsvr32.exe";
                    startInf.Arguments = string.Format("{0} \"{1}\"", "/s /u", redemptionFullPath);

                    Process.Start(startInf).WaitForExit();
                    File.Delete(redemptionFullPath);
                }
			}
			catch
			{}


			// Upgrade the options file.
			int lastUpgradeMajor = 0;
			int lastUpgradeMinor = 0;

			// Any failure during the upgrade is swallowed so that patching is never aborted by it.
			try
			{
				AddInInfo info = new AddInInfo();
				Options.Upgrade(info.OptionsFile, 
					info,
					ref lastUpgradeMajor,
					ref lastUpgradeMinor);
			}
			catch {}
		}		
	}	
}
