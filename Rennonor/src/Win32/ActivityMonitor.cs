namespace Rennonor.Win32 {

	using System;
	using System.Runtime.InteropServices;
	using System.Threading;
	using System.Timers;

	/// <summary>
	/// Provides facilities for watching user input and notifying 
	/// when the user is active or idle
	/// </summary>
	/// <remarks>
	/// 	<para>
	/// The <c>ActivityMonitor</c> class installs keyboard and mouse 
	/// hooks and uses a timer to raise two events when the user 
	/// is idle or active.
	/// </para>
	/// 	<para>
	/// The Idle event occurs when the user has been idle longer 
	/// than the <see cref="IdleInterval"/> threshold. The Active event 
	/// occurs as soon as the user performs an activity, i.e., mouse 
	/// movement or keyboard input, while IsIdle is true.
	/// </para>
	/// </remarks>
	public class ActivityMonitor : IDisposable {
		// Structure with information about 
		// the last activity of the user

		struct LASTINPUTINFO {
			/// <summary>
			/// Must be set to the structure size before calling GetLastInputInfo.
			/// </summary>
			public int cbSize;
			public int dwTime;
		}
		// Get time of last user activity
		[DllImport("USER32.DLL", SetLastError = true)]
		static extern bool GetLastInputInfo (ref LASTINPUTINFO ii);

		private const int WM_MOUSEMOVE = 0x0200;

		System.Timers.Timer m_Timer;
		DateTime m_LastActivityTime;
		TimeSpan m_IdleInterval = TimeSpan.FromMinutes (15);
		ManualResetEvent m_IdleObject;
		LocalWindowsHook m_KeyboardHook;
		LocalWindowsHook m_MouseHook;

		private event ActivityEventHandler m_IdleEvent;

		private event ActivityEventHandler m_ActiveEvent;

		private static ActivityMonitor m_Singleton;

		private ActivityMonitor () {
			// Initialize class members
			m_IdleObject = new ManualResetEvent (false);
			m_LastActivityTime = DateTime.Now;

			lock (this) {
				// Attach hook for keyboard events
				m_KeyboardHook = new LocalWindowsHook (HookType.WH_KEYBOARD);
				m_KeyboardHook.HookInvoked += new Rennonor.Win32.LocalWindowsHook.HookEventHandler (this.KeyboardHook_HookInvoked);
				m_KeyboardHook.Install ();

				// Attach hook for mouse events
				m_MouseHook = new LocalWindowsHook (HookType.WH_MOUSE);
				m_MouseHook.HookInvoked += new Rennonor.Win32.LocalWindowsHook.HookEventHandler (this.MouseHook_HookInvoked);
				m_MouseHook.Install ();

				// Start timer
				m_Timer = new System.Timers.Timer ();
				// Each firing reschedules itself with a computed interval, so automatic repeats
				// are turned off.
				m_Timer.AutoReset = false;
				m_Timer.Elapsed += new ElapsedEventHandler (this.Timer_Elapsed);
				m_Timer.Interval = m_IdleInterval.TotalMilliseconds;
				m_Timer.Start ();
			}
		}

		/// <summary>
		/// Gets the singleton instance of the ActivityMonitor
		/// </summary>
		/// <value>
		/// An <see cref="ActivityMonitor"/> object
		/// </value>
		/// <remarks>
		/// The <see cref="ActivityMonitor"/> class is a singleton because 
		/// creating extraneous instances cause problems attaching 
		/// to and releasing global Windows hooks.
		/// </remarks>
		public static ActivityMonitor CurrentMonitor {
			get {
				// The first access installs both hooks and starts the idle timer.
				if (m_Singleton == null)
					m_Singleton = new ActivityMonitor ();
				return m_Singleton;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the user is idle.
		/// </summary>
		/// <value><c>true</c> if this instance is idle; otherwise, <c>false</c>.</value>
		/// <remarks>
		/// The property returns <c>false</c> if the elapsed 
		/// time since last user input is less than the user 
		/// specified tolerance, or <see cref="IdleInterval"/>. It returns 
		/// <c>true</c> otherwise. When a user activity is detected 
		/// while idle, the <c>Active</c> event handler, if any, will be called.
		/// </remarks>
		public bool IsIdle {
			get { return DateTime.Now - m_LastActivityTime >= m_IdleInterval; }
		}

		/// <summary>
		/// And event object that can be used to monitor the idle state of the user.
		/// </summary>
		/// <value>The idle object.</value>
		public ManualResetEvent IdleObject {
			get { return m_IdleObject; }
		}

		/// <summary>
		/// Gets or sets the idle interval.
		/// </summary>
		/// <value>The idle interval.</value>
		/// <remarks>The default interval is 15 minutes. If the user 
		/// has been inactive for the entire interval, the Idle event is fired.</remarks>
		public TimeSpan IdleInterval {
			get { return m_IdleInterval; }
			set {
				lock (this) {
					// Restarting makes the countdown run the new interval from now.
					m_Timer.Stop ();
					m_IdleInterval = value;
					m_Timer.Interval = m_IdleInterval.TotalMilliseconds;
					m_Timer.Start ();
				}
			}
		}

		/// <summary>Occurs when the user goes idle</summary>
		/// <include file='CodeDoc/ActivityMonitor.xml' path='//EventHandler[@name="Idle"]'/>
		public event ActivityEventHandler Idle {
			add {
				lock (this) {
					// A matching event is raised at once on the subscribing thread while the lock
					// is held.
					m_IdleEvent += value;
					// If already idle, kick off the event
					if (this.IsIdle)
						OnIdle (new ActivityEventArgs (DateTime.Now));
				}
			}
			remove {
				m_IdleEvent -= value;
			}
		}

		/// <summary>Occurs when the user becomes active again</summary>
		/// <include file='CodeDoc/ActivityMonitor.xml' path='//EventHandler[@name="Active"]'/>
		public event ActivityEventHandler Active {
			add {
				lock (this) {
					m_ActiveEvent += value;
					// If not idle then kick off the event
					if (!this.IsIdle)
						this.OnActive (new ActivityEventArgs (DateTime.Now));
				}
			}
			remove {
				m_ActiveEvent -= value;
			}
		}

		protected void OnIdle (ActivityEventArgs e) {
			if (m_IdleEvent != null)
				m_IdleEvent (this, e);
		}

		protected void OnActive (ActivityEventArgs e) {
			if (m_ActiveEvent != null)
				m_ActiveEvent (this, e);
		}

		private void KeyboardHook_HookInvoked (Object sender, HookEventArgs e) {
			try {
				this.BecomeActive ();
			} catch (Exception ex) {
				Diagnostics.Log.Error (ex, "Exception in KeyboardHook handling");
			}
		}

		private void MouseHook_HookInvoked (Object sender, HookEventArgs e) {
			try {
				// Extra condition for mouse messages: msg must be mouse move!
				int msg = ((System.IntPtr) e.wParam).ToInt32 ();
				if (msg == WM_MOUSEMOVE)
					this.BecomeActive ();
			} catch (Exception ex) {
				Diagnostics.Log.Error (ex, "Exception in MouseHook handling");
			}
		}

		private void BecomeActive () {
			lock (this) {
				// Any activity clears the idle signal, so waiters on IdleObject block until the
				// next Idle.
				m_IdleObject.Reset ();
				// IsIdle must be read before the timestamp is updated. Afterwards it is always
				// false and Active would never be raised.
				bool idle = this.IsIdle;
				m_LastActivityTime = DateTime.Now;

				if (idle)
					this.OnActive (new ActivityEventArgs (m_LastActivityTime));
			}
		}

		private void Timer_Elapsed (Object sender, ElapsedEventArgs e) {
			try {
				lock (this) {
					// Dispose clears the timer under the same lock, so a callback that is already
					// queued stops here.
					if (m_Timer == null)
						return;

					// Example: with a 15 minute interval and activity 10 minutes ago, 5 minutes
					// remain.
					TimeSpan remaining = m_IdleInterval - (DateTime.Now - m_LastActivityTime);
					if (remaining <= TimeSpan.Zero) {
						// The hooks have seen no activity for the whole interval, so the
						// system-wide last input time is checked as well. With 4 minutes of system
						// idle time, the timer is re-armed for the other 11.
						long idleDuration = this.SystemIdleMilliseconds ();
						if (idleDuration < this.m_IdleInterval.TotalMilliseconds)
							remaining = m_IdleInterval - new TimeSpan (0 /*days*/, 0 /*hours*/, 0 /*minutes*/, 0 /*seconds*/, (int) idleDuration);
						else {
							// Signal idle condition and raise the Idle event

							this.m_IdleObject.Set ();
							this.OnIdle (new ActivityEventArgs (DateTime.Now));
							// The timer checks again a full interval later. Idle is raised again
							// on each interval while no input arrives.
							m_Timer.Interval = this.m_IdleInterval.TotalMilliseconds;
						}
					}
					if (remaining > TimeSpan.Zero)
						m_Timer.Interval = remaining.TotalMilliseconds;
					m_Timer.Start ();
				}
			} catch (Exception ex) {
				Diagnostics.Log.Error (ex, "Exception in IdleTimer_Elapsed handling");
			}
		}

		private long SystemIdleMilliseconds () {
			// If the query fails or throws, the user counts as idle for the whole interval.
			long msIdle = System.Int64.MaxValue;

			try {
				LASTINPUTINFO lii = new LASTINPUTINFO ();
				lii.cbSize = Marshal.SizeOf (lii);
				if (GetLastInputInfo (ref lii))
					msIdle = Environment.TickCount - lii.dwTime;
			} catch {
			}

			return msIdle;
		}

		public void Dispose () {
			lock (this) {
				m_MouseHook.Dispose ();
				m_MouseHook = null;
				m_KeyboardHook.Dispose ();
				m_KeyboardHook = null;
				m_Timer.Dispose ();
				m_Timer = null;
				// Clearing the singleton lets CurrentMonitor build a fresh instance.
				if (m_Singleton == this)
					m_Singleton = null;
				// Set last so that anything waiting on IdleObject is released once the monitor is
				// gone.
				m_IdleObject.Set ();
			}
		}

	}
}
