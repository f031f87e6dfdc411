using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Xml;
using Rennonor.Diagnostics;

namespace Rennonor.AppUpdater
{
	/// <summary>
	/// The update manifest an update server offers at the updater's UpdateUrl: an XML document
	/// whose elements are named after the properties here, signed (enveloped) by the server.
	/// </summary>
	public class ServerManifest
	{
		private readonly XmlDocument xml;

		public ServerManifest(XmlDocument xml)
		{
			this.xml = xml;
		}

		/// <summary>The document as read, signature included, for SignedXmlHelper.Verify.</summary>
		public XmlDocument XML { get { return xml; } }

		public string AvailableVersion { get { return Value("AvailableVersion"); } }
		public string NewVersionURL { get { return Value("NewVersionURL"); } }
		public string NewVersionComment { get { return Value("NewVersionComment"); } }
		/// <summary>The MD5 of the file at NewVersionURL, as SignedXmlHelper.ComputeMD5 gives it.</summary>
		public string MD5 { get { return Value("MD5"); } }
		public string NoticeMessage { get { return Value("NoticeMessage"); } }
		public string NoticeTitle { get { return Value("NoticeTitle"); } }
		public string NoticeLink { get { return Value("NoticeLink"); } }
		public string NoticeLinkText { get { return Value("NoticeLinkText"); } }
		/// <summary>A registry key that, where it exists, says the notice needs no showing.</summary>
		public string NoticeRegistry { get { return Value("NoticeRegistry"); } }
		/// <summary>Days between showings of the notice, as text.</summary>
		public string NoticeReminderInterval { get { string days = Value("NoticeReminderInterval"); return days.Length > 0 ? days : "0"; } }

		public bool IsServerVersionNewer(Version installed)
		{
			return AvailableVersion.Length > 0 && new Version(AvailableVersion) > installed;
		}

		private string Value(string name)
		{
			XmlNode node = xml.DocumentElement == null ? null : xml.DocumentElement[name];
			return node == null ? string.Empty : node.InnerText.Trim();
		}
	}

	public class UpdateCompleteEventArgs : EventArgs
	{
		public bool UpdateSucceeded;
		public string ErrorMessage;
		/// <summary>The downloaded file.</summary>
		public string NewFile;
		public Exception FailureException;
	}

	/// <summary>
	/// Checks an update server for a newer version of AssemblyToUpdate and downloads it. The
	/// download goes into the folder the add-in's loader installs patches from at the next start
	/// (Patch in the local application data), with the signed manifest beside it (its name and
	/// ".xml"), by which the loader checks it. Its events are raised on the thread that made the
	/// updater where that thread has a message loop.
	/// </summary>
	public class AppUpdater : Component, ISupportInitialize
	{
		public delegate bool CheckForUpdateEventHandler(object sender, ServerManifest vm);
		public delegate void UpdateCompleteEventHandler(object sender, UpdateCompleteEventArgs e);

		public event CheckForUpdateEventHandler OnCheckForUpdate;
		public event UpdateCompleteEventHandler OnUpdateComplete;

		public Assembly AssemblyToUpdate;
		public string UpdateUrl = "";
		public readonly UpdatePoller Poller;
		public readonly UpdateDownloader Downloader;

		private readonly SynchronizationContext context = SynchronizationContext.Current;
		private ServerManifest manifest;

		public AppUpdater(IContainer container)
		{
			if (container != null)
				container.Add(this);
			Poller = new UpdatePoller(this);
			Downloader = new UpdateDownloader(this);
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
			if (Poller.AutoStart)
				Poller.Start();
		}

		/// <summary>The folder downloads go to.</summary>
		public static string PatchDirectory
		{
			get { return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Patch"); }
		}

		public Version GetLatestInstalledVersion()
		{
			return (AssemblyToUpdate ?? Assembly.GetCallingAssembly()).GetName().Version;
		}

		/// <summary>
		/// Reads the manifest and raises OnCheckForUpdate with it; true when a handler says there
		/// is an update. False, and logged, when the manifest can't be read.
		/// </summary>
		public bool CheckForUpdates()
		{
			try
			{
				XmlDocument xml = new XmlDocument();
				xml.PreserveWhitespace = true;
				xml.XmlResolver = null;
				using (WebResponse response = WebRequest.Create(UpdateUrl).GetResponse())
				using (Stream stream = response.GetResponseStream())
					xml.Load(stream);
				manifest = new ServerManifest(xml);
			}
			catch (Exception e)
			{
				Log.Error("Could not read the update manifest at {0}: {1}", UpdateUrl, e.Message);
				return false;
			}
			bool update = false;
			CheckForUpdateEventHandler check = OnCheckForUpdate;
			if (check != null)
				Raise(delegate { update = check(this, manifest); }, true);
			return update;
		}

		/// <summary>Downloads what the last manifest offers; reads the manifest first if there is none.</summary>
		internal void Download(UpdateDownloader downloader)
		{
			UpdateCompleteEventArgs e = new UpdateCompleteEventArgs();
			try
			{
				if (manifest == null)
					CheckForUpdates();
				if (manifest == null)
					throw new WebException("the update manifest at " + UpdateUrl + " could not be read");
				Uri url = new Uri(new Uri(UpdateUrl), manifest.NewVersionURL);
				Directory.CreateDirectory(PatchDirectory);
				e.NewFile = Path.Combine(PatchDirectory, Path.GetFileName(url.LocalPath));
				string partial = e.NewFile + ".part";
				using (WebResponse response = WebRequest.Create(url).GetResponse())
				using (Stream from = response.GetResponseStream())
				using (FileStream to = File.Create(partial))
				{
					byte[] buffer = new byte[8192];
					for (int n; (n = from.Read(buffer, 0, buffer.Length)) > 0; )
					{
						if (downloader.Stopping)
							throw new OperationCanceledException("the download was stopped");
						to.Write(buffer, 0, n);
					}
				}
				if (File.Exists(e.NewFile))
					File.Delete(e.NewFile);
				File.Move(partial, e.NewFile);
				manifest.XML.Save(e.NewFile + ".xml");
				e.UpdateSucceeded = true;
			}
			catch (Exception x)
			{
				Log.Error(x, "Update download failed");
				e.UpdateSucceeded = false;
				e.ErrorMessage = x.Message;
				e.FailureException = x;
			}
			UpdateCompleteEventHandler complete = OnUpdateComplete;
			if (complete != null)
				Raise(delegate { complete(this, e); }, false);
		}

		private void Raise(SendOrPostCallback call, bool wait)
		{
			if (context == null || context == SynchronizationContext.Current)
				call(null);
			else if (wait)
				context.Send(call, null);
			else
				context.Post(call, null);
		}
	}

	/// <summary>Checks for updates in the background: first after InitialPollInterval, then every PollInterval (seconds).</summary>
	public class UpdatePoller
	{
		public bool AutoStart;
		/// <summary>Download as soon as an update is found.</summary>
		public bool DownloadOnDetection;
		public int InitialPollInterval = 60;
		public int PollInterval = 86400;

		private readonly AppUpdater updater;
		private Timer timer;

		internal UpdatePoller(AppUpdater updater)
		{
			this.updater = updater;
		}

		public void Start()
		{
			Stop();
			timer = new Timer(new TimerCallback(Poll), null, InitialPollInterval * 1000L, PollInterval * 1000L);
		}

		public void Stop()
		{
			if (timer != null)
				timer.Dispose();
			timer = null;
		}

		private void Poll(object state)
		{
			if (updater.CheckForUpdates() && DownloadOnDetection)
				updater.Downloader.Start();
		}
	}

	/// <summary>Downloads the update on a background thread; OnUpdateComplete tells how it went.</summary>
	public class UpdateDownloader
	{
		private readonly AppUpdater updater;
		private Thread thread;
		internal bool Stopping;

		internal UpdateDownloader(AppUpdater updater)
		{
			this.updater = updater;
		}

		public void Start()
		{
			if (thread != null && thread.IsAlive)
				return;
			Stopping = false;
			thread = new Thread(delegate () { updater.Download(this); });
			thread.Name = "Update download";
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>Ends a download under way, which then completes as failed.</summary>
		public void Stop()
		{
			Stopping = true;
		}
	}
}
