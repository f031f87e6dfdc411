/*
 * Base for describing a product: subclasses supply the names, version, company domain, program
 * directory and icons, and the virtual members build web addresses, an email address, help and
 * license file paths and per-user data folders from those values. Company and product short names
 * combine into a folder path that both the data folders and the fallback program lookup use.
 * Nothing here creates folders or checks that addresses exist.
 */
using System;
using System.Drawing;
using System.IO;

namespace Rennonor.Environment
{
	public abstract class ProductInfo
	{
		public abstract string Name { get; }
		public abstract string ShortName { get; }
		public abstract string Company { get; }
		public abstract string ShortCompany { get; }
		public abstract string Copyright { get; }
		public abstract string Version { get; }
		public abstract string ProgramDirectory { get; }
		public abstract string CompanyDomain { get; }
		public abstract Icon Icon { get; }
		public abstract Icon IconBusy { get; }

		public virtual string HelpFile { get { return ProgramFile(ShortName + ".chm"); } }
		public virtual string LicenseFile { get { return ProgramFile("License.rtf"); } }

		public virtual string CompanyUrl { get { return "www." + CompanyDomain; } }
		public virtual string ProductUrl { get { return CompanyUrl + "/" + ShortName; } }
		public virtual string HttpPurchaseUrl { get { return HttpProductUrl + "/buy.html"; } }
		public virtual string HttpReferUrl { get { return HttpProductUrl + "/refer.html"; } }
		public virtual string HttpProductUrl { get { return "http://" + ProductUrl; } }
		public virtual string SupportUrl { get { return ProductUrl + "/support.html"; } }
		public virtual string HttpSupportUrl { get { return "http://" + SupportUrl; } }
		public virtual string ProductEmail { get { return ShortName + "@" + CompanyDomain; } }

		public virtual string LocalAppDataDirectory
		{
			get
			{
				string sPath = System.Environment.GetFolderPath( System.Environment.SpecialFolder.LocalApplicationData );
				return System.IO.Path.Combine( sPath, CompanyProductPath );
			}
		}
		public virtual string RoamingAppDataDirectory
		{
			get
			{
				string sPath = System.Environment.GetFolderPath( System.Environment.SpecialFolder.ApplicationData );
				return System.IO.Path.Combine( sPath, CompanyProductPath );
			}
		}

		/// <summary>
		/// Looks in ProgramDirectory first, then in the Program Files folder under
		/// ShortCompany\ShortName; when neither has the file, it returns the ProgramDirectory path
		/// anyway, so callers must check that the file exists.
		/// </summary>
		public string ProgramFile( String filename )
		{
			String filepath = System.IO.Path.Combine(ProgramDirectory, filename);
			if ( File.Exists( filepath ) ) return filepath;
			String dir = System.IO.Path.Combine( System.Environment.GetFolderPath( System.Environment.SpecialFolder.ProgramFiles ), CompanyProductPath );
			String path = System.IO.Path.Combine( dir, filename );
			if ( File.Exists( path ) ) return path;
			return filepath;
		}

		public string CompanyProductPath
		{
			get { return System.IO.Path.Combine( ShortCompany, ShortName ); }
		}

		public override string ToString()
		{
			return string.Format("{0} v{1} [prog={2}]", Name, Version, ProgramDirectory);
		}
    }
}
