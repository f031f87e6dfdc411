/*
 * Static logger for the whole program. Each public level method builds one message string and
 * hands it to DoLog. DoLog appends the caller's name and a thread tag, then prefixes the seconds
 * since the previous message and a padded level label. WriteLine always sends the result to the
 * debug output, but sends it to the Listeners only when its level is at or above Level. The shared
 * state is lasttime, Level, MainThread and Listeners, and Close empties Listeners.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Collections;

namespace Rennonor.Diagnostics
{
  public sealed class Log
  {
    private Log() {}

    public static void Error(string text)
    {
      DoLog(LogLevel.Error, text);
    }

    public static void Error(string format, params object[] args)
    {
      DoLog(LogLevel.Error, string.Format(format, args));
    }

    public static void Error(Exception e)
    {
      DoLog(LogLevel.Error, "***** Exception: "+e.ToString());
    }
    public static void Error(Exception e, string message)
    {
      DoLog(LogLevel.Error, "***** "+message+": "+e.ToString());
    }

    public static void Info(string text)
    {
      DoLog(LogLevel.Info, text);
    }

    public static void Info(string format, params object[] args)
    {
      DoLog(LogLevel.Info, string.Format(format, args));
    }

    public static void Debug()
    {
      DoLog(LogLevel.Debug, string.Empty);
    }

    public static void Debug(string text)
    {
      DoLog(LogLevel.Debug, text);
    }

    public static void Debug(string format, params object[] args)
    {
      DoLog(LogLevel.Debug, string.Format(format, args));
    }

    static void DoLog(LogLevel level, string text)
    {
      // Passing 2 reaches one frame further up than GetCaller(1), so that the public Log overload
      // between the real caller and DoLog is stepped over. Adding another wrapper layer would
      // change which name is reported.
      string caller = "["+StackUtil.GetCaller(2)+"]";
      string thread = Thread.CurrentThread == MainThread ? "" : GetThreadName();

      // The space is added only for non-empty text, so Debug() logs just the caller and thread
      // tags.
      if (text.Length > 0)
        text += " ";
      text += caller+thread;

      // also print the timing information
      TimeSpan delta = DateTime.Now - lasttime;
      // All threads share lasttime, so the delta counts from the last message on any thread. The
      // first message counts from when the static fields were set.
      lasttime = DateTime.Now;

      string label = level+": ";
      // Padding aligns the labels: "Info: " has six characters and gains one space, while "Debug:
      // " and "Error: " already have seven.
      label = label.PadLeft(7, ' ');
      // For example, 1.5 seconds since the last message gives "(01.50s) ".
      text = "("+delta.TotalSeconds.ToString("00.00")+"s) "+label+text;

      WriteLine(level, text);
    }

    static void WriteLine(LogLevel level, string text)
    {
      text += System.Environment.NewLine;

      // always write to the debug stream
      System.Diagnostics.Debug.Write(text);

      // if the level is at or above the filter level then write to listeners
      if (level >= Level)
      {
        foreach (ILogListener listener in Listeners)
          listener.Write(text);
      }
    }

    /// <summary>
    /// The listeners are removed after closing, so later messages reach only the debug output.
    /// </summary>
    public static void Close()
    {
      foreach (ILogListener listener in Listeners)
        listener.Close();
      Listeners.Clear();
    }

    static string GetThreadName()
    {
      // The thread's hash code serves as its id, and the name and a pool mark are appended when
      // present.
      string id = Thread.CurrentThread.GetHashCode().ToString();
      if (Thread.CurrentThread.Name != null)
        id = (id+" "+Thread.CurrentThread.Name);
      if (Thread.CurrentThread.IsThreadPoolThread)
        id = (id+" (pool)");
      return "<thread "+id+">";
    }

    //
    // Settings
    //

    public static LogLevel Level = LogLevel.Debug;

    /// <summary>
    /// This holds the thread that is current when the static fields are set. Messages from that
    /// thread get no thread tag.
    /// </summary>
    public static Thread MainThread = System.Threading.Thread.CurrentThread;

    public static ArrayList Listeners = new ArrayList();


    //
    // Data
    //

    static DateTime lasttime = DateTime.Now;
  }
}
