/*
 * Turns an interop COMException into a more specific subclass chosen from its HRESULT, falling
 * back to the base COMException for codes it does not know. GetException compares the whole
 * HRESULT against E_ABORT first, then maps the low 16 bits to security, missing-message, store and
 * network errors.
 */
using System;

namespace Rennonor.Exceptions
{
	public class COMException : RennonorException
	{
		private const uint E_ABORT = 0x80004004;
		
		public COMException( string msg, Exception inner ) : base( msg, inner ){}

		public static COMException GetException( String msg, System.Runtime.InteropServices.COMException inner )
		{
			// ErrorCode is an int; the unchecked cast keeps its bits, so negative HRESULTs match
			// the uint constants.
			uint hresult = (uint)inner.ErrorCode;
			uint code;

			switch(hresult)
			{
				case E_ABORT: return new OperationAbortedException(msg, inner);
			}

			// Keeping only the low 16 bits drops the severity and facility, so 0x80070005 gives
			// 0x0005 and a SecurityException, and the same code from any facility maps the same
			// way.
			code = hresult&0xFFFF;
			switch(code)
			{
				case 0x0005: return new SecurityException(msg, inner);
				case 0x010F: return new MessageNotFoundException(msg, inner);
				case 0x0111:
				case 0x0119: return new StoreException(msg, inner);
				case 0x0115:
				case 0x0116:
				case 0x011D: return new NetworkException(msg, inner);
				default: return new COMException(msg, inner);
			}
		}
	}
	public class OperationAbortedException : COMException
	{
		public OperationAbortedException( string msg, Exception inner ) : base( msg, inner ){}
	}
	public class NetworkException : COMException
	{
		public NetworkException( string msg, Exception inner ) : base( msg, inner ){}
	}
	public class SecurityException : COMException
	{
		public SecurityException( string msg, Exception inner ) : base( msg, inner ){}
	}
	public class StoreException : COMException
	{
		public StoreException( string msg, Exception inner ) : base( msg, inner ){}
	}
	public class MessageNotFoundException : COMException
	{
		public MessageNotFoundException( string msg, Exception inner ) : base( msg, inner ){}
	}
}
