/*
 * An exception built with the missing file's path as its message.
 */
using Rennonor.Exceptions;

namespace Rennonor.Environment
{
  public class MissingProgramFileException : RennonorException
  {
    public MissingProgramFileException(string path) : base(path) {}
  }
}
