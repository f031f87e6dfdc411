using System.Collections;
using System.IO;

namespace Rennonor.IO
{
	/// <summary>
	/// Hands out file paths in a temporary folder of its own and removes them all on Delete.
	/// </summary>
	public class TempFileCollection
	{
		private string folder;
		private ArrayList files = new ArrayList();

		/// <summary>
		/// A path named name in the collection's folder; the file itself is not created.
		/// </summary>
		public string Create(string name)
		{
			if (folder == null)
				folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
			string file = Path.Combine(folder, name);
			files.Add(file);
			return file;
		}

		public void Delete()
		{
			foreach (string file in files)
				if (File.Exists(file))
					File.Delete(file);
			files.Clear();
			if (folder != null && Directory.Exists(folder))
				Directory.Delete(folder, true);
			folder = null;
		}
	}
}
