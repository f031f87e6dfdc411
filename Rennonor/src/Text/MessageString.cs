namespace Rennonor.Text
{
	public enum MessageLevel
	{
		Debug,
		Info,
		Warning,
		Error
	}

	/// <summary>
	/// A line of text with the level it was reported at.
	/// </summary>
	public class MessageString
	{
		public readonly string Text;
		public readonly MessageLevel Level;

		public MessageString(MessageLevel level, string text)
		{
			Level = level;
			Text = text;
		}

		public override string ToString()
		{
			return Level + ": " + Text;
		}
	}
}
