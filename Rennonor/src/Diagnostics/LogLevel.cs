namespace Rennonor.Diagnostics
{
	/// <summary>
	/// Severity of a log line; Log passes a line to its listeners when it is at or above Log.Level.
	/// </summary>
	public enum LogLevel
	{
		Debug,
		Info,
		Error
	}
}
