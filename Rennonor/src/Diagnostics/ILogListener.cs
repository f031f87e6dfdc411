namespace Rennonor.Diagnostics
{
	/// <summary>
	/// Receives every log line at or above Log.Level; see Log.Listeners.
	/// </summary>
	public interface ILogListener
	{
		void Write(string text);
		void Close();
	}
}
