using System;
using System.Windows.Forms;
using Chrome.Configuration;

namespace Chrome.Indexing
{
	/// <summary>
	/// Starts automatic indexing every Options.UpdateInterval while Options.AutomaticIndex is on,
	/// and soon after Start when the index has never been completed. With AutoSuspend, such a run
	/// waits until the user is idle.
	/// </summary>
	public class Launcher
	{
		/// <summary>Automatic runs wait for the user to be idle.</summary>
		public bool AutoSuspend = true;

		private readonly Options options;
		private readonly Indexer indexer;
		private readonly Timer timer = new Timer();
		private const int FirstRunDelay = 5000;

		public Launcher(Options options, Indexer indexer)
		{
			this.options = options;
			this.indexer = indexer;
			timer.Tick += new EventHandler(timer_Tick);
		}

		public void Start()
		{
			timer.Interval = new ChromeIndex(options).Status.fullyIndexed ? Interval : FirstRunDelay;
			timer.Start();
		}

		public void Stop()
		{
			timer.Stop();
		}

		private int Interval
		{
			get { return (int) Math.Max(1000, Math.Min(Int32.MaxValue, options.UpdateInterval.TotalMilliseconds)); }
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			timer.Interval = Interval;
			if (options.AutomaticIndex && indexer.IsIdle)
				indexer.Start(false, AutoSuspend);
		}
	}
}
