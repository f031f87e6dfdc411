using System;
using Rennonor.Win32;

namespace Rennonor.Timers
{
	/// <summary>
	/// Measures how long the user has left the application alone: the time since the last
	/// keyboard or mouse input it saw, or since Start when there was none.
	/// </summary>
	public class IdleTimer : IDisposable
	{
		private LocalWindowsHook keyboard = new LocalWindowsHook(HookType.WH_KEYBOARD);
		private LocalWindowsHook mouse = new LocalWindowsHook(HookType.WH_MOUSE);
		private DateTime lastInput = DateTime.Now;

		/// <summary>How long without input counts as idle.</summary>
		public TimeSpan IdleInterval = TimeSpan.FromMinutes(1);

		public IdleTimer()
		{
			keyboard.HookInvoked += new LocalWindowsHook.HookEventHandler(Input);
			mouse.HookInvoked += new LocalWindowsHook.HookEventHandler(Input);
		}

		public void Start()
		{
			lastInput = DateTime.Now;
			keyboard.Install();
			mouse.Install();
		}

		public void Dispose()
		{
			keyboard.Dispose();
			mouse.Dispose();
		}

		/// <summary>The time since the last input.</summary>
		public TimeSpan Idle
		{
			get { return DateTime.Now - lastInput; }
		}

		public bool IsIdle
		{
			get { return Idle >= IdleInterval; }
		}

		private void Input(object sender, HookEventArgs e)
		{
			lastInput = DateTime.Now;
		}
	}
}
