/*
 * Base exception for the program's errors. Both constructors copy DefaultHelpLink into HelpLink
 * when it is set, so setting it once tags every exception created afterwards.
 */
#region Using directives
using System;
#endregion namespace System.Runtime.Serialization;

namespace Rennonor.Exceptions
{
  public class RennonorException : System.ApplicationException
  {
    public RennonorException(string msg)
      : base(msg)
    {
      if(DefaultHelpLink != null)
        this.HelpLink = DefaultHelpLink;
    }
    public RennonorException(string msg, Exception inner)
      : base(msg,inner)
    {
      if(DefaultHelpLink != null)
        this.HelpLink = DefaultHelpLink;
    }

    public static string DefaultHelpLink = null;

  }
}
