using System;

namespace Rennonor.Forms
{
	/// <summary>
	/// The key-modifier options of RegisterHotKey.
	/// </summary>
	[Flags]
	public enum HotKeyFlags : uint
	{
		MOD_ALT = 0x0001,
		MOD_CONTROL = 0x0002,
		MOD_SHIFT = 0x0004,
		MOD_WIN = 0x0008
	}
}
