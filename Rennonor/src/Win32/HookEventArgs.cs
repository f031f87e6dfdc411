namespace Rennonor.Win32 {
	using System;
	/// <summary>Parameters for the EventHookEventHandler exposed by LocalWindowsHook.</summary>

	public class HookEventArgs : EventArgs {
		/// <summary>Defines whether this message should be passed to CallNextEventHook</summary>
		/// <include file='CodeDoc/HookEventArgs.xml' path='//Field[@name="HookCode"]'/>
		public int HookCode;

		/// <summary>wParam</summary>
		/// <include file='CodeDoc/HookEventArgs.xml' path='//Field[@name="wParam"]'/>
		public nint wParam;

		/// <summary>lParam</summary>
		/// <include file='CodeDoc/HookEventArgs.xml' path='//Field[@name="lParam"]'/>
		public nint lParam;

		/// <summary>Initializes a new instance of the <see cref="HookEventArgs" /> class.</summary>
		/// <include file='CodeDoc/HookEventArgs.xml' path='//Constructor[@name="Constructor"]'/>
		public HookEventArgs () {
		}
	}
}
