namespace Rennonor.Win32 {
	using System;
	using System.Windows.Forms;

	/// <summary>Raised by ActivityMonitor when the user goes idle or becomes active.</summary>
	public delegate void ActivityEventHandler (object sender, ActivityEventArgs e);

	/// <summary>The hook kinds, with their Win32 numbers.</summary>
	public enum HookType {
		WH_KEYBOARD = 2,
		WH_MOUSE = 7
	}

	/// <summary>
	/// A local (this process) keyboard or mouse hook. It watches the input messages the
	/// application's message loops take, before they are dispatched, and raises HookInvoked with
	/// the values a Win32 hook procedure of its type gets: for the keyboard the virtual key in
	/// wParam, for the mouse the message in wParam.
	/// </summary>
	public class LocalWindowsHook : IMessageFilter, IDisposable {
		public delegate void HookEventHandler (object sender, HookEventArgs e);

		public event HookEventHandler HookInvoked;

		private const int HC_ACTION = 0;
		private readonly HookType type;
		private bool installed;

		public LocalWindowsHook (HookType type) {
			this.type = type;
		}

		public void Install () {
			if (!installed)
				Application.AddMessageFilter (this);
			installed = true;
		}

		public void Uninstall () {
			if (installed)
				Application.RemoveMessageFilter (this);
			installed = false;
		}

		public void Dispose () {
			Uninstall ();
		}

		public bool PreFilterMessage (ref Message m) {
			// WM_KEYFIRST..WM_KEYLAST and WM_MOUSEFIRST..WM_MOUSELAST
			bool key = m.Msg >= 0x0100 && m.Msg <= 0x0109;
			bool mouse = m.Msg >= 0x0200 && m.Msg <= 0x020E;
			HookEventHandler handler = HookInvoked;
			if (handler != null && (type == HookType.WH_KEYBOARD ? key : mouse)) {
				HookEventArgs e = new HookEventArgs ();
				e.HookCode = HC_ACTION;
				e.wParam = type == HookType.WH_KEYBOARD ? m.WParam : (nint) m.Msg;
				e.lParam = m.LParam;
				handler (this, e);
			}
			return false;
		}
	}
}
