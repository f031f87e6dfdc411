/*
 * Registers a system-wide hot key for the process's main window and, acting as a message filter,
 * calls the overridable HotKeyHandler when the matching WM_HOTKEY message arrives. The hot key id
 * is a global atom made from the name, so equal names give equal ids. Callers set Modifiers and
 * Key, call Register, and must add the object to the application's message filters for
 * PreFilterMessage to run.
 */
using System;
using System.Windows.Forms;
using Rennonor.Diagnostics;

namespace Rennonor.Forms
{
	public class HotKey : IMessageFilter
	{
		private string m_name;
		private ushort m_msgId;
		private char m_hotkey;
		private HotKeyFlags m_modifiers;
		private IntPtr m_hWnd;

		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern bool RegisterHotKey(
			int /* HWND */ hWnd,  // handle to window
			int id,               // hot key identifier
			uint fsModifiers,     // key-modifier options
			uint vk               // virtual-key code
			);
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern bool UnregisterHotKey(
			int hWnd,  // handle to window
			int id     // hot key identifier
			);

		[System.Runtime.InteropServices.DllImport("kernel32.dll")]
		private static extern ushort GlobalAddAtom( IntPtr lpString );

		public HotKey( string name )
		{
			m_name = name;
			m_msgId = CreateMsgId(name);
		}

		public HotKeyFlags Modifiers
		{
			get { return m_modifiers; }
			set { m_modifiers = value; }
		}
		public char Key
		{
			get { return m_hotkey; }
			set { m_hotkey = value; }
		}

		public bool Register()
		{
			// Drops any earlier registration of this id before registering again with the current
			// window.
			Unregister();

			// Connect to current process
			System.Diagnostics.Process proc = System.Diagnostics.Process.GetCurrentProcess();
			m_hWnd = proc.MainWindowHandle;

			uint modifiers = (uint)m_modifiers;
			// The char is passed as the virtual-key code, which matches for uppercase letters and
			// digits.
			if(!RegisterHotKey((int)m_hWnd, m_msgId, modifiers, m_hotkey))
			{
				Log.Error("Could not register hot key {0}", m_name);
				return false;
			}
			return true;
		}

		public void Unregister()
		{
			if(!UnregisterHotKey((int)m_hWnd, m_msgId))
			{
				Log.Error("Could not unregister hot key: {0}", m_name);
			}
		}

		public virtual void HotKeyHandler()
		{
		}

		public bool PreFilterMessage(ref Message m)
		{
			// 0x0312 is WM_HOTKEY; its WParam carries the id that was registered.
			if (m.Msg == 0x0312)
			{
				// Check id first to eliminate unnecessary calls to HotKeyHandler.
				// This makes sure you have the right message.
				ushort id = (ushort)(int)m.WParam;
				if(id == m_msgId)
				{
					HotKeyHandler();
					// Returning true consumes the message, so it is not dispatched any further.
					return true;
				}
			}
			return false;
		}

		private static ushort CreateMsgId( string name )
		{
			ushort msgId;
			IntPtr lpString = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(name);
			// The atom table keeps its own copy of the string, so the unmanaged buffer can be
			// freed right after; the returned atom serves as the hot key id.
			msgId = GlobalAddAtom(lpString);
			System.Runtime.InteropServices.Marshal.FreeHGlobal(lpString);
			return msgId;
		}
	}
}
