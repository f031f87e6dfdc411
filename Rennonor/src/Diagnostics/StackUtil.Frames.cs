using System.Diagnostics;

namespace Rennonor.Diagnostics
{
  public sealed partial class StackUtil
  {
    /// <summary>
    /// Returns "Class.Method" for each frame of the calling thread, innermost first, leaving out
    /// this method and the given number of frames above it.
    /// </summary>
    public static string[] GetStack(int skipframes)
    {
      StackFrame[] frames = new StackTrace(skipframes + 1, false).GetFrames() ?? new StackFrame[0];
      string[] stack = new string[frames.Length];
      for (int i = 0; i < frames.Length; ++i)
      {
        System.Reflection.MethodBase method = frames[i].GetMethod();
        stack[i] = method == null ? "?" : (method.DeclaringType == null ? "" : method.DeclaringType.Name + ".") + method.Name;
      }
      return stack;
    }
  }
}
