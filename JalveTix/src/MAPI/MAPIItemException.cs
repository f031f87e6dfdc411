/*
 * An OlkException subtype that passes a message and inner exception through.
 */
using System;
using JalveTix.Objects;

namespace JalveTix.MAPI
{
    public class MAPIItemException : OlkException
    {
        public MAPIItemException(string msg, Exception inner)
            : base(msg, inner)
        {

        }
    }
}
