using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Rennonor.Diagnostics;
using Rennonor.Xml;

namespace Chrome.Configuration
{
	/// <summary>
	/// The add-in's settings for one profile, kept as XML in AddInInfo.OptionsFile. Save writes the
	/// file and raises Changed, with the Options as sender, so that the parts that read a setting
	/// pick up the new value. A missing or unreadable file gives the defaults.
	/// </summary>
	public class Options
	{
		/// <summary>Index by itself every UpdateInterval while the user is idle.</summary>
		public bool AutomaticIndex = true;
		/// <summary>Index and search word stems, so "run" finds "running".</summary>
		public bool UseStemming = true;
		public bool ShowSysTrayIcon = true;
		public bool AutoCheckUpdates = true;
		/// <summary>Offer to send a feedback report after an indexing run with errors.</summary>
		public bool ReportFeedback = true;
		/// <summary>Show the indexer's pop-up while it runs.</summary>
		public bool ShowIndexerNotify = true;
		/// <summary>Milliseconds to wait after each item indexed; 0 for none.</summary>
		public int SlowIndexer = 0;
		public int IndexerMergeFactor = 10;
		/// <summary>Where the update manifest is read from: by default the update server on this machine (README).</summary>
		public string UpdaterUrl = "http://127.0.0.1:8642/download/Version.xml";
		public string NoticeLastMessage = "";
		public DateTime NoticeLastDisplay = DateTime.MinValue;
		/// <summary>The folder of the index, the log and the other data of this profile.</summary>
		public string DataDirectory = "";
		/// <summary>What the indexer indexes: DocCollections.</summary>
		[XmlArrayItem(typeof(Chrome.Indexing.MailFolderCollection)), XmlArrayItem(typeof(Chrome.Indexing.FileSystemCollection))]
		public ArrayList Collections = new ArrayList();
		/// <summary>The add-in version that last upgraded the file, as major.minor.</summary>
		public int UpgradedMajor = 0;
		public int UpgradedMinor = 0;

		/// <summary>How long the user must be idle before the indexer runs by itself.</summary>
		[XmlIgnore]
		public TimeSpan IdleInterval = TimeSpan.FromMinutes(1);
		/// <summary>How often automatic indexing runs.</summary>
		[XmlIgnore]
		public TimeSpan UpdateInterval = TimeSpan.FromHours(1);

		[XmlElement("IdleInterval")]
		public string IdleIntervalText
		{
			get { return XmlConvert.ToString(IdleInterval); }
			set { IdleInterval = XmlConvert.ToTimeSpan(value); }
		}

		[XmlElement("UpdateInterval")]
		public string UpdateIntervalText
		{
			get { return XmlConvert.ToString(UpdateInterval); }
			set { UpdateInterval = XmlConvert.ToTimeSpan(value); }
		}

		public event EventHandler Changed;

		private string file;

		public Options() {}

		/// <summary>
		/// The options in file; the defaults where it is missing or can't be read. Without a data
		/// directory, the profile gets one beside the file, named after it.
		/// </summary>
		public static Options Load(string file, AddInInfo info)
		{
			Options options = (Options) FastXmlSerializer.Load(file, typeof(Options), DeserializeErrorStrategy.UseDefault);
			options.file = file;
			if (options.DataDirectory == null || options.DataDirectory.Length == 0)
			{
				string name = Path.GetFileNameWithoutExtension(file);
				if (name.StartsWith("Options.", StringComparison.OrdinalIgnoreCase))
					name = name.Substring("Options.".Length);
				options.DataDirectory = Path.Combine(info.LocalAppDataDirectory, name);
			}
			return options;
		}

		public void Save()
		{
			FastXmlSerializer.Save(file, this);
			EventHandler changed = Changed;
			if (changed != null)
				changed(this, EventArgs.Empty);
		}

		/// <summary>An independent copy: changing one changes nothing in the other.</summary>
		public Options Copy()
		{
			XmlSerializer serializer = new XmlSerializer(typeof(Options));
			StringWriter text = new StringWriter();
			serializer.Serialize(text, this);
			Options copy = (Options) serializer.Deserialize(new StringReader(text.ToString()));
			copy.file = file;
			return copy;
		}

		/// <summary>A path in the data directory.</summary>
		public string DataPath(string relative)
		{
			return Path.Combine(DataDirectory, relative);
		}

		/// <summary>
		/// Brings the options file up to this version of the add-in: settings it lacks get their
		/// defaults, and the file is written again in the current form, marked with this version.
		/// major and minor give the version that last upgraded it.
		/// </summary>
		public static void Upgrade(string file, AddInInfo info, ref int major, ref int minor)
		{
			Options options = Load(file, info);
			major = options.UpgradedMajor;
			minor = options.UpgradedMinor;
			Version version = new Version(info.Version);
			if (new Version(major, minor) >= new Version(version.Major, version.Minor) && File.Exists(file))
				return;
			Log.Info("Upgrading options {0} from {1}.{2} to {3}", file, major, minor, version);
			options.UpgradedMajor = version.Major;
			options.UpgradedMinor = version.Minor;
			options.Save();
		}
	}
}
