/*
 * An exception whose message is "resource " followed by the given name.
 */
namespace Rennonor.Exceptions
{
  public class ResourceException : RennonorException
  {
    public ResourceException(string name)
      : base("resource "+name)  {}
  }
}
