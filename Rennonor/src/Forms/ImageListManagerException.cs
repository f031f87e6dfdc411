/*
 * An exception that passes the given message to the base class, adding nothing.
 */
using Rennonor.Exceptions;

namespace Rennonor.Forms
{
  public class ImageListManagerException : RennonorException
  {
    public ImageListManagerException(string message) : base(message)
    {
    }
  }
}
