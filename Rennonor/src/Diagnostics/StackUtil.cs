namespace Rennonor.Diagnostics
{
  public sealed partial class StackUtil
  {
    public static string[] GetStack()
    {
      // 1 frame is to skip this frame, the one inside GetStack
      return GetStack(1);
    }

    /// <summary>
    /// Returns up to FrameCount frames joined by spaces, starting StackDistanceToCaller frames
    /// above the caller; returns empty if the stack is shorter.
    /// </summary>
    public static string GetFrames(int StackDistanceToCaller, int FrameCount)
    {
      string[] stack = GetStack();
      string frames = "";
      // One more frame is added to skip GetFrames itself, which sits on top of the stack GetStack
      // returns.
      StackDistanceToCaller++;
      for (int i=0; i<FrameCount; ++i)
      {
        int frame = StackDistanceToCaller+i;
        if (frame >= stack.Length)
        {
          break;
        }
        if (frames.Length > 0)
          frames += " ";
        frames += stack[frame];
      }
      return frames;
    }

    /// <summary>
    /// Returns the simple name of the caller's method, class.
    /// </summary>
    public static string GetCaller()
    {
      // 2 frames because we want to skip this method and the caller
      // so that this method returns the info of the caller, not of itself
      return GetFrames(2, 1);
    }

    /// <summary>
    /// Returns the simple name of the caller's method, class
    /// skipping a specified number of frames.
    /// </summary>
    /// <param name="skipframes">the number of frames to skip</param>
    /// <remarks>Increment the argument to get access to frames further
    /// back up in the call stack.
    /// </remarks>
    public static string GetCaller(int skipframes)
    {
      // The extra frame covers this overload, so GetCaller(2) from DoLog gives the caller of the
      // public Log method.
      return GetFrames(skipframes+1, 1);
    }

    private StackUtil() {}
  }
}
