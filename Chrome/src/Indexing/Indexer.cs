using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Chrome.Configuration;
using JalveTix.Objects;
using Rennonor.Diagnostics;
using Rennonor.Text;
using Rennonor.Timers;

namespace Chrome.Indexing
{
	/// <summary>Normal: the user watches, so the indexer runs at once; Hidden: it waits until the user is idle.</summary>
	public enum IndexerWindowState
	{
		Hidden,
		Normal
	}

	/// <summary>A window or pop-up that shows the indexer; the indexer calls it on the UI thread.</summary>
	public interface IViewer
	{
		/// <summary>The state or the overall progress changed; clearall: a new run began.</summary>
		void OnOverall(Indexer sender, bool clearall);
		/// <summary>The task at index in sender.Tasks was added or changed.</summary>
		void OnUpdateTask(Indexer sender, int index);
		void OnMessage(Indexer sender, MessageString message);
	}

	/// <summary>What IndexWorker reports to: the Indexer, or the older indexer window.</summary>
	public interface IIndexerWindow
	{
		string safe_labelProgress_Text { get; set; }
		void safe_StartProgressBars(int max, bool hide);
		void safe_StartSubProgressBar(int max, bool update);
		void safe_IncrementProgress(int subProgress, int totalProgress);
		string safe_labelDocument_Text { set; }
		string safe_labelPerformance_Text { set; }
		string safe_form_Text { set; }
		string safe_labelError_Text { set; }
		Color safe_labelError_ForeColor { get; set; }
		bool safe_checkBoxDetails_Checked { set; }
		string safe_textBoxInfo_Text { get; set; }
		void safe_Show();
		IndexerWindowState safe_indexerWindowState { get; }
	}

	/// <summary>How far a task is: Done of Total, either -1 while unknown.</summary>
	public class TaskProgress
	{
		public int Done = -1;
		public int Total = -1;
		public bool IsComplete;

		public bool IsPercentMeaningful
		{
			get { return Total > 0 && Done >= 0; }
		}

		public double Percent
		{
			get { return IsPercentMeaningful ? Math.Min(100.0, 100.0 * Done / Total) : 0; }
		}
	}

	/// <summary>One folder of an indexing run, or the run as a whole.</summary>
	public class IndexerTask
	{
		public readonly string Name;
		/// <summary>The messages the task gave, a line each.</summary>
		public string Details = "";
		public int Errors;
		public readonly TaskProgress Progress = new TaskProgress();

		public IndexerTask(string name)
		{
			Name = name;
		}
	}

	/// <summary>
	/// Runs the IndexWorker over the options' collections and tells the registered viewers, on the
	/// UI thread, how it goes: the worker reports through the safe_* members, as it did to the
	/// indexer window, and they become tasks, progress and messages here. Each folder is a task;
	/// "Error:", "Halted:", "Warning:" and "Info:" lines are messages, all but Info count as errors.
	/// </summary>
	public class Indexer : IIndexerWindow
	{
		public enum IndexerState
		{
			Idle,
			Stopped,
			Running
		}

		private static Indexer current;

		private readonly Options options;
		private readonly Control marshal = new Control();
		private readonly ViewerCollection viewers = new ViewerCollection();
		private readonly IndexerTaskCollection tasks = new IndexerTaskCollection();
		private readonly MessageStringCollection messages = new MessageStringCollection();
		private IndexerTask overall = new IndexerTask("Indexing");
		private IndexerTask task;
		private IndexWorker worker;
		private IdleTimer idleTimer;
		private IndexerState state = IndexerState.Idle;
		private Exception exception;
		private bool suspend, stopping;
		private int folder, documents;
		private DateTime started;
		private string labelProgress = "", textInfo = "", labelError = "", labelDocument = "";
		private Color labelErrorColor = Color.Empty;

		public Indexer(Options options)
		{
			this.options = options;
			// Calls from the worker's thread reach the viewers through this control's thread.
			IntPtr handle = marshal.Handle;
			current = this;
		}

		public static Indexer CurrentIndexer
		{
			get { return current; }
		}

		public IndexerState State { get { return state; } }
		public IndexerTask OverallTask { get { return overall; } }
		public IndexerTaskCollection Tasks { get { return tasks; } }
		public MessageStringCollection Messages { get { return messages; } }
		/// <summary>What ended the last run, or null.</summary>
		public Exception Exception { get { return exception; } }
		public bool IsIdle { get { return state != IndexerState.Running; } }

		/// <summary>Running, but waiting for the user to be idle.</summary>
		public bool IsSuspended
		{
			get { return state == IndexerState.Running && suspend && idleTimer != null && !idleTimer.IsIdle; }
		}

		/// <summary>Documents indexed per second in this run.</summary>
		public double Rate
		{
			get
			{
				double seconds = (DateTime.Now - started).TotalSeconds;
				return seconds > 0 ? documents / seconds : 0;
			}
		}

		public void RegisterViewer(IViewer viewer)
		{
			if (!viewers.Contains(viewer))
				viewers.Add(viewer);
			Post(delegate { Call(viewer, v => v.OnOverall(this, true)); });
		}

		public void UnregisterViewer(IViewer viewer)
		{
			if (viewers.Contains(viewer))
				viewers.Remove(viewer);
		}

		/// <summary>Starts a run at once, unless one is running; the first run lists the store's folders.</summary>
		public void Start(bool rebuild)
		{
			Start(rebuild, false);
		}

		/// <summary>suspendUntilIdle: the run waits while the user works, until Resume.</summary>
		internal void Start(bool rebuild, bool suspendUntilIdle)
		{
			if (state == IndexerState.Running)
				return;
			if (options.Collections.Count == 0 && NameSpace.Current != null)
			{
				options.Collections.AddRange(DocCollection.StoreFolders(NameSpace.Current));
				options.Save();
			}
			Log.Info("Indexer starting, rebuild={0}, suspended={1}", rebuild, suspendUntilIdle);
			suspend = suspendUntilIdle;
			stopping = false;
			exception = null;
			tasks.Clear();
			messages.Clear();
			overall = new IndexerTask("Indexing");
			task = null;
			folder = documents = 0;
			started = DateTime.Now;
			labelProgress = textInfo = labelError = labelDocument = "";
			labelErrorColor = Color.Empty;
			idleTimer = new IdleTimer();
			idleTimer.IdleInterval = options.IdleInterval;
			idleTimer.Start();
			state = IndexerState.Running;
			worker = new IndexWorker(this, options, rebuild);
			worker.Finished += new IndexWorker.FinishedEventHandler(worker_Finished);
			Overall(true);
			worker.Start(true);
		}

		/// <summary>Asks the run to stop; it stops after the item at hand.</summary>
		public void Stop()
		{
			// The worker's thread clears the field when the run ends.
			IndexWorker running = worker;
			if (running != null)
			{
				stopping = true;
				running.Stop();
			}
		}

		/// <summary>A suspended run goes on now, without waiting for the user to be idle.</summary>
		public void Resume()
		{
			if (suspend)
			{
				suspend = false;
				Overall(false);
			}
		}

		private void worker_Finished(object sender, IndexWorker.FinishedEventArgs e)
		{
			Log.Debug("Indexer finished: {0}", e);
			exception = e.Exception;
			if (task != null)
				task.Progress.IsComplete = true;
			UpdateTask();
			if (!stopping && exception == null)
			{
				overall.Progress.Done = overall.Progress.Total = folder;
				overall.Progress.IsComplete = true;
			}
			state = stopping ? IndexerState.Stopped : IndexerState.Idle;
			worker = null;
			idleTimer.Dispose();
			Overall(false);
			if ((e.TotalErrors > 0 || e.TotalWarnings > 0) && e.Exception == null && AddIn.Me != null)
				Post(delegate { Feedback(e); });
		}

		/// <summary>
		/// After a run with errors, offers to send them as a feedback report; a halted run's
		/// exception is offered by the viewers instead.
		/// </summary>
		private void Feedback(IndexWorker.FinishedEventArgs e)
		{
			string[] lines = new string[messages.Count];
			for (int i = 0; i < lines.Length; i++)
				lines[i] = messages[i].ToString();
			Chrome.Support.FeedbackReport report = new Chrome.Support.FeedbackReport(null,
				string.Format("Indexing Feedback ({0} errors/{1} warnings)", e.TotalErrors, e.TotalWarnings), "indexing errors");
			report.AddObject("IndexingErrorCounts", e.ToString());
			report.AddObject("IndexingErrors", string.Join(System.Environment.NewLine, lines));
			report.Send();
		}

		// The worker's reports

		public string safe_labelProgress_Text
		{
			get { return labelProgress; }
			set
			{
				labelProgress = value;
				Match m = Regex.Match(value, @"^(?:Rebuilding|Updating) (.*) \(folder (\d+) of (\d+)\)");
				if (m.Success && int.Parse(m.Groups[2].Value) != folder)
				{
					if (task != null)
						task.Progress.IsComplete = true;
					UpdateTask();
					folder = int.Parse(m.Groups[2].Value);
					overall.Progress.Done = folder - 1;
					overall.Progress.Total = int.Parse(m.Groups[3].Value);
					task = new IndexerTask(m.Groups[1].Value);
					int index = tasks.Add(task);
					Post(delegate { Each(v => v.OnUpdateTask(this, index)); });
				}
				Overall(false);
			}
		}

		public void safe_StartProgressBars(int max, bool hide)
		{
		}

		public void safe_StartSubProgressBar(int max, bool update)
		{
			if (task == null)
				return;
			task.Progress.Total = max == Int32.MaxValue ? -1 : max;
			task.Progress.Done = max == Int32.MaxValue ? -1 : 0;
			UpdateTask();
		}

		public void safe_IncrementProgress(int subProgress, int totalProgress)
		{
			if (task != null && subProgress >= 0)
			{
				task.Progress.Done = subProgress;
				UpdateTask();
			}
		}

		/// <summary>The item being indexed: each one set counts toward the rate.</summary>
		public string safe_labelDocument_Text
		{
			get { return labelDocument; }
			set
			{
				labelDocument = value;
				if (value != null && value.Length > 0)
					documents++;
			}
		}

		public string safe_labelPerformance_Text { get; set; }
		public string safe_form_Text { get; set; }
		public bool safe_checkBoxDetails_Checked { get; set; }

		public string safe_labelError_Text
		{
			get { return labelError; }
			set { labelError = value; }
		}

		public Color safe_labelError_ForeColor
		{
			get { return labelErrorColor; }
			set { labelErrorColor = value; }
		}

		/// <summary>The log: what is appended is one line per message.</summary>
		public string safe_textBoxInfo_Text
		{
			get { return textInfo; }
			set
			{
				string added = value.StartsWith(textInfo) ? value.Substring(textInfo.Length) : value;
				textInfo = value;
				foreach (string line in added.Split(new string[] { System.Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
					Output(Regex.Replace(line, @"^\[[^\]]*\] ", ""));
			}
		}

		/// <summary>The worker wants the indexer shown: an error or a warning came.</summary>
		public void safe_Show()
		{
			Overall(false);
		}

		public IndexerWindowState safe_indexerWindowState
		{
			get { return suspend ? IndexerWindowState.Hidden : IndexerWindowState.Normal; }
		}

		private void Output(string line)
		{
			Log.Debug("Indexer: {0}", line);
			if (task != null)
				task.Details += line + System.Environment.NewLine;
			MessageLevel level;
			if (line.StartsWith("Error: ") || line.StartsWith("Halted: "))
				level = MessageLevel.Error;
			else if (line.StartsWith("Warning: "))
				level = MessageLevel.Warning;
			else if (line.StartsWith("Info: "))
				level = MessageLevel.Info;
			else
				return;
			if (level != MessageLevel.Info)
			{
				overall.Errors++;
				if (task != null)
					task.Errors++;
				UpdateTask();
			}
			MessageString message = new MessageString(level, line.Substring(line.IndexOf(": ") + 2));
			messages.Add(message);
			Post(delegate { Each(v => v.OnMessage(this, message)); });
		}

		// Viewer calls, on the UI thread

		private void Overall(bool clearall)
		{
			Post(delegate { Each(v => v.OnOverall(this, clearall)); });
		}

		private void UpdateTask()
		{
			int index = task == null ? -1 : tasks.IndexOf(task);
			if (index >= 0)
				Post(delegate { Each(v => v.OnUpdateTask(this, index)); });
		}

		private void Post(MethodInvoker call)
		{
			if (marshal.InvokeRequired)
				marshal.BeginInvoke(call);
			else
				call();
		}

		private void Each(Action<IViewer> call)
		{
			IViewer[] all = new IViewer[viewers.Count];
			((System.Collections.ICollection) viewers).CopyTo(all, 0);
			foreach (IViewer viewer in all)
				Call(viewer, call);
		}

		private void Call(IViewer viewer, Action<IViewer> call)
		{
			try
			{
				call(viewer);
			}
			catch (Exception e)
			{
				Log.Error(e, "Indexer viewer failed");
			}
		}
	}
}
