/*
 * Argument error that, besides the message passed to RennonorException, records the argument's
 * name and value.
 */
using System;

namespace Rennonor.Exceptions
{
	/// <summary>
	/// Within Rennonor.Exceptions this name hides System.ArgumentException.
	/// </summary>
	public class ArgumentException : RennonorException
	{
		/// <summary>
		/// Set only by the three-argument constructor; with the message-only constructor both stay
		/// null.
		/// </summary>
		private string argumentName;
		private object argument;

		public ArgumentException(string msg) : base(msg){}

		public ArgumentException(string argumentName, object argument, string msg) : base(msg)
		{
			this.argumentName = argumentName;
			this.argument = argument;
		}
	}
}
