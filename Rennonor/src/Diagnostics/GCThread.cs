/*
 * Starts a background thread at construction that, every Interval seconds, logs the managed heap
 * size, forces a full collection, waits for pending finalizers, collects again to reclaim the
 * objects those finalizers released, and logs the size again. Interval is read at the start of
 * each sleep, so a change applies from the next cycle.
 */
using System;
using System.Threading;

namespace Rennonor.Diagnostics
{
	public class GCThread
	{
		private Thread m_Thread;
		private int m_iSeconds;

		public GCThread( int iSeconds )
		{
			m_iSeconds = iSeconds;
			m_Thread = new Thread(new ThreadStart(Run) );
			m_Thread.Name = "Debug GC Thread";
			m_Thread.IsBackground = true;
			m_Thread.Priority = ThreadPriority.Normal;
			m_Thread.Start();
		}

		public int Interval
		{
			get { return m_iSeconds; }
			set { m_iSeconds = value; }
		}

		private void Run()
		{
			for(;;)
			{
				Thread.Sleep( TimeSpan.FromSeconds( m_iSeconds ) );
				Rennonor.Diagnostics.Log.Debug( "GC thread kicking in: {0}", GC.GetTotalMemory(false) );
				GC.Collect();
				GC.WaitForPendingFinalizers();
				GC.Collect();
				Rennonor.Diagnostics.Log.Debug( "GC thread finished: {0}", GC.GetTotalMemory(false) );
			}
		}
	}
}
