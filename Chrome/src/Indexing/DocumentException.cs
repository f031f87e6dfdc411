/*
 * Defines a document error that carries a message and its underlying cause through the
 * RennonorException base.
 */
using System;
using Rennonor.Exceptions;

namespace Chrome.Indexing
{
	public class DocumentException : RennonorException
	{
		public DocumentException( string msg, Exception inner ) : base( msg, inner )
		{
		}
	}
}
