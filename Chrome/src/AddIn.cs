using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Extensibility;
using Chrome.Configuration;
using Chrome.Indexing;
using Chrome.Registration;
using Chrome.Search;
using Chrome.UI;
using JalveTix;
using JalveTix.Objects;
using Rennonor.Diagnostics;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Chrome
{
	/// <summary>
	/// The add-in, as the shim creates it: on connection it checks the client, opens the options,
	/// the log and the registration, puts the tray icon up and a toolbar into every explorer,
	/// and starts the indexer. Every window reaches the add-in through AddIn.Me.
	/// </summary>
	public class AddIn : IDTExtensibility2
	{
		private static AddIn me;

		private readonly AddInInfo info = new AddInInfo();
		private readonly Hashtable bars = new Hashtable();
		private SysTray sysTray;
		private FileListener log;
		private IndexerNotifyForm indexerNotifyForm;

		public static AddIn Me
		{
			get { return me; }
		}

		public AddInInfo Info { get { return info; } }
		public Options Options;
		public ApplicationObject Application;
		public NameSpace NameSpace;
		public RegistrationInfo Registration;
		public SearchForm SearchForm;
		public Indexer Indexer;
		public Launcher Launcher;

		internal SysTray SysTray { get { return sysTray; } }

		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			SelfTest test = new SelfTest();
			if (!test.Run())
			{
				MessageBox.Show(test.Error, info.Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			me = this;
			Application = new ApplicationObject((Outlook.Application) application);
			NameSpace = Application.OpenNameSpace();
			Options = Options.Load(info.OptionsFile, info);
			log = new FileListener(Options.DataPath(Path.Combine("Log Files", info.ShortName + ".log")));
			Log.Listeners.Add(log);
			Report.Transmit += new EventHandler(Report_Transmit);
			BugReport.Collect += new EventHandler(BugReport_Collect);
			Log.Info("Connecting {0}: {1}", info, connectMode);

			Registration = RegistrationInfo.Load();
			RegistrationKey.Load().StartEval(false);

			sysTray = new SysTray(Options);
			SearchForm = new SearchForm();
			Application.NewExplorer += new ApplicationObject.ExplorerHandler(Application_NewExplorer);
			Application.ClosedExplorer += new ApplicationObject.ExplorerHandler(Application_ClosedExplorer);
			Application.AddExisting();

			Indexer = new Indexer(Options);
			Launcher = new Launcher(Options, Indexer);
			Launcher.Start();
			if (Options.ShowIndexerNotify)
				indexerNotifyForm = new IndexerNotifyForm();
		}

		public void OnAddInsUpdate(ref Array custom)
		{
			Log.Debug("Add-ins updated");
		}

		/// <summary>With the client's windows up: the first search is warmed up, and the user reminded to register.</summary>
		public void OnStartupComplete(ref Array custom)
		{
			if (me != this)
				return;
			new SearchWarmup(Options);
			Registration.Ask();
		}

		public void OnBeginShutdown(ref Array custom)
		{
			if (me != this)
				return;
			Launcher.Stop();
			Indexer.Stop();
		}

		/// <summary>Closes the add-in's windows and lets go of the client.</summary>
		public void OnDisconnection(ext_DisconnectMode removeMode, ref Array custom)
		{
			if (me != this)
				return;
			Log.Info("Disconnecting: {0}", removeMode);
			UICleanup.DoCleanup();
			Launcher.Stop();
			Indexer.Stop();
			foreach (ChromeBar bar in bars.Values)
				bar.Dispose();
			bars.Clear();
			if (indexerNotifyForm != null)
				indexerNotifyForm.Close();
			SearchForm.Close();
			sysTray.Close();
			Report.Transmit -= new EventHandler(Report_Transmit);
			BugReport.Collect -= new EventHandler(BugReport_Collect);
			NameSpace.Cleanup();
			Application.Dispose();
			Log.Close();
			me = null;
		}

		/// <summary>A report goes to the product's address as a mail the user reviews and sends.</summary>
		private void Report_Transmit(object sender, EventArgs e)
		{
			Report report = (Report) sender;
			JalveTix.Objects.MailItem.SendInteractive(Application, info.ProductEmail, report.Title, report.Body, info.Name, report.Files);
		}

		/// <summary>Every bug report carries the log.</summary>
		private void BugReport_Collect(object sender, EventArgs e)
		{
			try
			{
				using (FileStream file = new FileStream(log.CurrentFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				using (StreamReader reader = new StreamReader(file))
					((Report) sender).AddObject("Log", reader.ReadToEnd());
			}
			catch (Exception x)
			{
				Log.Debug("No log for the report: {0}", x.Message);
			}
		}

		private void Application_NewExplorer(JalveTix.AddIns.Explorer explorer)
		{
			try
			{
				ChromeBar bar = new ChromeBar();
				bar.Attach(explorer.CommandBars);
				bars[explorer] = bar;
			}
			catch (Exception e)
			{
				Log.Error(e, "Could not put the toolbar into the explorer");
			}
		}

		private void Application_ClosedExplorer(JalveTix.AddIns.Explorer explorer)
		{
			ChromeBar bar = (ChromeBar) bars[explorer];
			if (bar != null)
				bar.Dispose();
			bars.Remove(explorer);
		}
	}
}
