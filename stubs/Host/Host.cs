// Part of the stand-in for the mail client (host program): the program. `MailHost.exe <store folder>
// [ProgId]` opens the store, shows one explorer, loads the add-in with that ProgId from the
// assemblies beside the exe and runs its lifecycle as the real host does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace MailHost
{
	/// <summary>
	/// What every ApplicationClass of the process shares: the store and the windows. MailHost.exe
	/// opens the store named on its command line; any other process opens the one named by the
	/// environment variable MAILHOST_STORE when it makes its first ApplicationClass.
	/// </summary>
	internal static class Host
	{
		internal const int E_FAIL = unchecked((int) 0x80004005);
		internal const int E_INVALIDARG = unchecked((int) 0x80070057);

		internal static bool Running;
		internal static Store Store;
		internal static ExplorerList Explorers;
		internal static InspectorList Inspectors;
		internal static readonly AddInList AddIns = new AddInList();

		/// <summary>
		/// Outside the host's process: opens the store MAILHOST_STORE names, unless it is open already
		/// (a test that points the variable at another folder gets that store from then on).
		/// </summary>
		internal static void Open()
		{
			string dir = Environment.GetEnvironmentVariable("MAILHOST_STORE");
			if (Running || (Store != null && (string.IsNullOrEmpty(dir) || Store.Root == Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar))))
				return;
			if (string.IsNullOrEmpty(dir))
				// REGDB_E_CLASSNOTREG, as where the mail client is not installed.
				throw new COMException("the mail client is not running here and MAILHOST_STORE names no store", unchecked((int) 0x80040154));
			Open(dir);
		}

		internal static void Open(string dir)
		{
			Store = new Store(dir);
			Explorers = new ExplorerList();
			Inspectors = new InspectorList();
		}

		/// <summary>Shows folder in the explorer, or in a new one (raising NewExplorer) when none is open.</summary>
		internal static void ShowFolder(Folder folder)
		{
			ExplorerWindow e = Explorers.Active;
			if (e != null)
				e.CurrentFolder = folder;
			else
				Explorers.Add(folder, true).Form.Show();
		}

		internal static void Display(Mail mail, bool modal) => Inspectors.Open(mail, modal);

		internal static void CloseInspectors(Mail mail)
		{
			foreach (InspectorWindow i in Inspectors.list.ToArray())
				if (i.CurrentItem == mail)
					i.Form.Close();
		}

		/// <summary>Runs a call into the add-in; what it throws is printed, and the host goes on.</summary>
		internal static bool Safe(string what, Action call)
		{
			try
			{
				call();
				return true;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("MailHost: {0} threw {1}", what, e is TargetInvocationException ? e.InnerException : e);
				return false;
			}
		}

		/// <summary>An optional flag argument: true only when it is a true bool.</summary>
		internal static bool Flag(object value) => value is bool && (bool) value;
	}

	internal class AddIn : COMAddIn
	{
		internal AddIn(string progId)
		{
			ProgId = progId;
		}

		public string Description => ProgId;
		public string ProgId { get; }
		public bool Connect { get; internal set; } = true;
	}

	internal class AddInList : COMAddIns
	{
		internal readonly List<AddIn> list = new List<AddIn>();
		public int Count => list.Count;
		public IEnumerator GetEnumerator() => list.ToArray().GetEnumerator();
	}

	/// <summary>
	/// The host's start and end, for Main and for tests of an add-in: Start opens the store, shows
	/// the explorer and connects the add-in; Stop closes the windows and disconnects it.
	/// </summary>
	public static class Program
	{
		static IDTExtensibility2 addIn;
		static Array custom = new object[0];

		[STAThread]
		static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: MailHost <store folder> [ProgId]");
				return 2;
			}
			System.Windows.Forms.Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
			System.Windows.Forms.Application.ThreadException += (s, e) => Console.Error.WriteLine("MailHost: unhandled {0}", e.Exception);
			Form explorer = Start(args[0], args.Length < 2 ? null : args[1]);
			System.Windows.Forms.Application.Run(explorer);
			Stop();
			// The host's process ends here, whatever threads the add-in left running.
			Environment.Exit(0);
			return 0;
		}

		/// <summary>Opens the store, shows its explorer and connects the add-in with progId (none if null); gives the explorer's window.</summary>
		public static Form Start(string store, string progId)
		{
			Host.Open(store);
			Host.Running = true;
			ExplorerWindow explorer = Host.Explorers.Add(Host.Store.Default(OlDefaultFolders.olFolderInbox), false);

			addIn = null;
			if (progId == null)
				Console.Error.WriteLine("MailHost: no ProgId given; running without an add-in");
			else
				addIn = Load(progId);
			if (addIn != null)
			{
				AddIn inst = new AddIn(progId);
				Host.AddIns.list.Add(inst);
				if (Host.Safe("OnConnection", () => addIn.OnConnection(new ApplicationClass(), ext_ConnectMode.ext_cm_Startup, inst, ref custom)))
				{
					Host.Safe("OnAddInsUpdate", () => addIn.OnAddInsUpdate(ref custom));
					Host.Safe("OnStartupComplete", () => addIn.OnStartupComplete(ref custom));
				}
				else
				{
					// As the real host does, an add-in whose OnConnection fails is not called again.
					inst.Connect = false;
					addIn = null;
				}
			}
			explorer.Form.Show();
			return explorer.Form;
		}

		/// <summary>Closes the windows left, then shuts the add-in down as the host does when its last explorer closes.</summary>
		public static void Stop()
		{
			foreach (InspectorWindow i in Host.Inspectors.list.ToArray())
				i.Form.Close();
			foreach (ExplorerWindow e in Host.Explorers.Cast<ExplorerWindow>().ToArray())
				e.Form.Close();
			if (addIn != null)
			{
				Host.Safe("OnBeginShutdown", () => addIn.OnBeginShutdown(ref custom));
				Host.Safe("OnDisconnection", () => addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom));
			}
			addIn = null;
			Host.AddIns.list.Clear();
			Host.Running = false;
		}

		/// <summary>
		/// Makes the add-in: a public class implementing IDTExtensibility2 in a .dll or .exe beside the
		/// host, whose [ProgId] or full name is progId. Null (and a message) if none is found or made.
		/// </summary>
		static IDTExtensibility2 Load(string progId)
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			foreach (string file in Directory.GetFiles(dir).Where(f => f.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)).OrderBy(f => f, StringComparer.Ordinal))
			{
				System.Type[] types;
				try
				{
					types = Assembly.LoadFrom(file).GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				catch (Exception)
				{
					continue;
				}
				foreach (System.Type t in types)
					if (t != null && t.IsPublic && t.IsClass && !t.IsAbstract && typeof(IDTExtensibility2).IsAssignableFrom(t)
						&& (string.Equals(t.FullName, progId, StringComparison.OrdinalIgnoreCase)
						|| string.Equals(((ProgIdAttribute) Attribute.GetCustomAttribute(t, typeof(ProgIdAttribute)))?.Value, progId, StringComparison.OrdinalIgnoreCase)))
					{
						IDTExtensibility2 addIn = null;
						Host.Safe("creating " + t.FullName, () => addIn = (IDTExtensibility2) Activator.CreateInstance(t));
						return addIn;
					}
			}
			Console.Error.WriteLine("MailHost: no add-in with ProgId {0} beside the host in {1}; running without one", progId, dir);
			return null;
		}
	}
}
