/*
 * Appends log text to a file and flushes after each write, opening the writer only when it is
 * first needed. With Rollover on, a write that would bring the file size plus the characters
 * written to RollOverSize first closes the file and renames it to a timestamped backup starting
 * with "to-", so the next open starts a new file. The constructor creates the directory and
 * deletes "to-" files in it that were last written more than RetainFor ago. Open and rename
 * failures are only reported to Debug output.
 */
using System;
using System.IO;

namespace Rennonor.Diagnostics
{
	public class FileListener : ILogListener
	{
		private string file;
		public string CurrentFile { get { return file; } }
		private StreamWriter writer = null;
		private long written = 0;
		private long originalsize = 0;
		public bool Rollover = true;
		public int RollOverSize = 512000;
		public TimeSpan RetainFor = TimeSpan.FromDays(7);


		public FileListener( string file )
		{
			this.file = file;
			if ( !Directory.Exists( directory ) ) Directory.CreateDirectory( directory );
			writer = null;
			// Field initializers run before this body, so the cleanup always uses the seven-day
			// default; setting RetainFor later only matters to code that runs cleanup again.
			RemoveAncient();
		}

		public void Write( string text )
		{
			// Sizes are counted in characters, not bytes: with 500000 in the file at open, 10000
			// written since and a 2500-character text, the sum is 512500 >= 512000, so the file
			// rolls over before the text is written; a writer must be open, so the first write
			// after an open never rolls.
			if ( Rollover && writer != null && ( originalsize + written + text.Length ) >= RollOverSize ) RollOver();
			if ( writer == null ) Open();
			if ( writer != null )
			{
				writer.Write( text );
				writer.Flush();
				written += text.Length;
			}
		}

		public void Write( string format, params object[] args )
		{
			Write( string.Format( format, args ) );
		}

		public void RollOver()
		{
			DateTime now = DateTime.Now;
			string date = string.Format( "{0:0000}-{1:00}-{2:00}-{3:00}.{4:00}.{5:00}", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second );
			string backupfile = Path.Combine( directory, "to-" + date + "-" + filename );
			try
			{
				Close();
				// Close comes first so the file can be renamed; if the move fails, the writer
				// stays null and the next Write reopens the same file for append.
				File.Move( file, backupfile );
			}
			catch ( Exception ex )
			{
				System.Diagnostics.Debug.WriteLine( string.Format( "Can't Rollover {0} to {1}, Exception={2}", file, backupfile, ex.ToString() ) );
			}
		}

		private void RemoveAncient()
		{
			try
			{
				string[] files = Directory.GetFiles( directory, "to-*" );
				foreach ( string path in files )
				{
					FileInfo info = new FileInfo( path );
					if ( DateTime.Now - info.LastWriteTime > RetainFor ) info.Delete();
				}
			}
			catch ( Exception )
			{
			}
		}

		private void Open()
		{
			if ( writer != null ) throw new InvalidOperationException( "log is already open" );
			Stream stream = null;
			try
			{
				// FileShare.ReadWrite lets other processes read the log while it is held open.
				stream = File.Open( file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite );
				writer = new StreamWriter( stream );
				FileInfo info = new FileInfo( file );
				// Size on disk before anything is written by this listener; together with written
				// it decides when to roll over.
				originalsize = info.Length;
				written = 0;
			}
			catch ( Exception ex )
			{
				writer = null;
				if ( stream != null ) stream.Close();
				System.Diagnostics.Debug.WriteLine( string.Format( "can't open log file {0} - {1}", file, ex.Message ) );
			}
		}

		public void Close()
		{
			if ( writer != null )
			{
				writer.Close();
				writer = null;
			}
		}

		private string filename { get { return Path.GetFileName( file ); } }
		private string directory { get { return Path.GetDirectoryName( Path.GetFullPath( file ) ); } }
	}
}
