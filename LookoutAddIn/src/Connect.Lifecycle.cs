using Extensibility;
using System;
using System.Reflection;

namespace LookoutAddIn
{
	/// <summary>
	/// The lifecycle the host drives: on connection a waiting patch is installed, the add-in's
	/// assembly loaded and its Chrome.AddIn created; every call is then passed on to it.
	/// </summary>
	public partial class Connect
	{
		PatchManager patchManager;

		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			try
			{
				patchManager = new PatchManager(myLog);
				patchManager.CheckForPatch();
				string name = LoadAssemblyName();
				myLog.Debug("Loading " + name);
				Assembly chrome = Assembly.LoadFrom(name);
				patchManager.RunBeforePatchStarted(chrome);
				addIn = (IDTExtensibility2) chrome.CreateInstance("Chrome.AddIn");
				addIn.OnConnection(application, connectMode, addInInst, ref custom);
				patchManager.RunAfterPatchStarted();
			}
			catch (Exception exception)
			{
				myLog.Error("Caught exception connecting: " + exception);
				addIn = null;
				throw;
			}
		}

		public void OnDisconnection(ext_DisconnectMode removeMode, ref Array custom)
		{
			if (addIn != null)
				addIn.OnDisconnection(removeMode, ref custom);
			addIn = null;
			myLog.Error("Shut down");
		}

		public void OnAddInsUpdate(ref Array custom)
		{
			if (addIn != null)
				addIn.OnAddInsUpdate(ref custom);
		}

		public void OnStartupComplete(ref Array custom)
		{
			if (addIn != null)
				addIn.OnStartupComplete(ref custom);
		}

		public void OnBeginShutdown(ref Array custom)
		{
			if (addIn != null)
				addIn.OnBeginShutdown(ref custom);
		}
	}
}
