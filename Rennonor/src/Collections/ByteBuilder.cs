using System.IO;

namespace Rennonor.Collections
{
	/// <summary>
	/// Collects bytes as they arrive. Bytes is the buffer itself, which may be longer than the
	/// data: only its first Length bytes count.
	/// </summary>
	public class ByteBuilder
	{
		private MemoryStream buffer = new MemoryStream();

		public void Append(byte[] bytes, int count)
		{
			buffer.Write(bytes, 0, count);
		}

		public byte[] Bytes { get { return buffer.GetBuffer(); } }

		public int Length { get { return (int) buffer.Length; } }
	}
}
