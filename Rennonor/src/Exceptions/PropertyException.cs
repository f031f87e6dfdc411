/*
 * An exception carrying a property-related message, with nothing added.
 */
namespace Rennonor.Exceptions
{
  public class PropertyException : RennonorException
  {
    public PropertyException(string msg)
      : base(msg) {}
  }
}
