/*
 * Exception base for the Objects namespace, built on RennonorException with optional inner
 * exception.
 */
using System;
using Rennonor.Exceptions;

namespace JalveTix.Objects
{

    public class OlkException : RennonorException
    {
        public OlkException(string msg) : base(msg)
        {
		
        }

        public OlkException(string msg, Exception inner) : base(msg,inner)
        {
		
        }
    }
}
