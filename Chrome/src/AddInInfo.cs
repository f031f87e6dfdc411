using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using Rennonor;
using Rennonor.IO;
using Rennonor.Environment;
using Rennonor.Exceptions;

using JalveTix.Objects;

namespace Chrome
{
	/// <summary>
	/// Add-in information like version, icon etc.
	/// </summary>
	public class AddInInfo : ProductInfo
	{
		public AddInInfo() 
		{ }

		public override string Name
		{
			get
			{
				return "Lookout";
			}
		}

		public override string ShortName
		{
			get
			{
				return "Lookout";
			}
		}

		public override string Version
		{
			get
			{
				return ProductAssembly.GetName().Version.ToString();
			}
		}

		public override string Company
		{
			get
			{
				return "Northwind Labs";
			}
		}

		public override string ShortCompany
		{
			get
			{
				return "Northwind Labs";
			}
		}

		public override string CompanyDomain
		{
			get
			{
				return "vendor.example";
			}
		}

		public override string Copyright
		{
			get
			{
				const string year = "2003";
				string years = year;
				// A range appears only after the start year: in a later year the text reads
				// start-current, otherwise just the start year.
				if (DateTime.Now.Year > Convert.ToInt32(year)) 
				{
					years += "-" + DateTime.Now.Year.ToString();
				}
				return string.Format("Copyright (c) {0} {1}", Company, years);
			}
		}

		public override string ProgramDirectory
		{
			get
			{
				return Path.GetDirectoryName(ProductAssembly.Location);
			}
		}

		public override Icon Icon
		{
			get
			{
				Icon i = new Icon(this.GetType(), "AddIn.ico");
				if (i == null)
				{
					throw new ResourceException("AddIn.ico");
				}
				return i;
			}
		}

		public override Icon IconBusy
		{
			get
			{
				Icon i = new Icon(this.GetType(), "AddIn-Working.ico");
				if (i == null)
				{
					throw new ResourceException("AddIn-Working.ico");
				}				
				return i;
			}
		}

		public string ProfileName
		{
			get
			{
				return NameSpace.Current.CurrentProfileName;
			}
		}

		public string OptionsFile
		{
			get
			{
				// Each profile gets its own file, named Options.<safe profile name>.xml.
				return Path.Combine(LocalAppDataDirectory, 
					"Options." + Util.MakeSafeName(ProfileName) + ".xml");
			}
		}

		private Assembly ProductAssembly
		{
			get
			{
				// Resolved through typeof(AddIn), not through the calling assembly.
				return Assembly.GetAssembly(typeof (AddIn));
			}
		}
	}
}
