using System.IO;
using System.Collections;

namespace Rennonor.IO
{
	/// <summary>
	/// Группа методов для работы с каталогами
	/// </summary>
	public class DirectoryUtil
	{

		#region Метод, позволяющий вычислить суммарный размер файлов в папке и её подпапках

		/// <summary>
		/// Builds a DirectoryInfo for the path and sums it recursively; a missing folder or an
		/// unreadable subfolder throws instead of being skipped.
		/// </summary>
		public static long DirSize (string d) 
		{    
			DirectoryInfo di = new DirectoryInfo(d);
			return DirSize(di); 
		}

		public static long DirSize(DirectoryInfo d) 
		{    		
      
			long Size = 0;    
			// Add file sizes.
			FileInfo[] fis = d.GetFiles();
			foreach (FileInfo fi in fis) 
			{      
				Size += fi.Length;    
			}
			// Add subdirectory sizes.
			DirectoryInfo[] dis = d.GetDirectories();
			foreach (DirectoryInfo di in dis) 
  
			{
				// Recursion goes through every subfolder, hidden and system ones included, unlike
				// the GetNormal methods below.
				Size += DirSize(di);   
			}
			return(Size);  
		}

		#endregion

		/// <summary>
		/// Получение нормальных файлов
		/// </summary>
		/// <param name="directory">Папка</param>
		/// <returns>Массив нормально доступных файлов</returns>
		public static FileInfo[] GetNormalFiles(string directory)
		{
			ArrayList result = new ArrayList();
			FileInfo fi;
			foreach (string fileName in Directory.GetFiles(directory))
			{
				// A file whose attributes cannot be read is silently dropped, so the result may
				// hold fewer entries than the folder.
				try
				{
					fi = new FileInfo(fileName);
					if (IsNormal(fi))
					{
						result.Add(fi);
					}
				}
				catch
				{}
			}
			// The typed ToArray overload is needed; without the type argument the cast to
			// FileInfo[] would fail.
			return (FileInfo[])result.ToArray(typeof(FileInfo));
		}

		/// <summary>
		/// Получение нормальных каталогов
		/// </summary>
		/// <param name="directory">Папка</param>
		/// <returns>Массив нормально доступных каталогов</returns>
		public static DirectoryInfo[] GetNormalDirectories(string directory)
		{
			ArrayList result = new ArrayList();
			DirectoryInfo di;
			foreach (string dirName in Directory.GetDirectories(directory))
			{
				try
				{
					di = new DirectoryInfo(dirName);
					if (IsNormal(di))
					{
						result.Add(di);
					}
				}
				catch
				{}
			}
			return (DirectoryInfo[])result.ToArray(typeof(DirectoryInfo));
		}

		/// <summary>
		/// Является ли файл или папка нормальным
		/// </summary>
		/// <param name="info">файл или каталог</param> 
		/// <returns>Если скрытый, системный или автономный - false</returns>
		public static bool IsNormal(System.IO.FileSystemInfo info)
		{
			// True only when none of Hidden, System or Offline is set; ReadOnly or Archive alone
			// still count as normal.
			return (info.Attributes & (System.IO.FileAttributes.Hidden
				| System.IO.FileAttributes.System
				| System.IO.FileAttributes.Offline)) == 0;
		}

		private DirectoryUtil()
		{}
	}
}
