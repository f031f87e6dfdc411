// Part of the stand-in for the mail client (host program): the namespace of a third-party mail library
// that the add-in's code names in a using. (The Extensibility types, IDTExtensibility2 and its enums,
// are not written here: the interop assembly that the stdole package depends on, and that stdole's
// types are forwarded to, already holds them with the real shapes and values, and a second copy would
// make every use of them ambiguous.)
namespace Interop.Redemption
{
	/// <summary>
	/// Only a using names this namespace; nothing in it is called, and the host never makes one.
	/// </summary>
	public interface SafeMailItem
	{
	}
}
