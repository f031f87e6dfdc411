using System.Collections;
using System.Xml.Serialization;
using Rennonor.Xml;

namespace Chrome.Support
{
	/// <summary>The reports the user has seen and does not want to be asked about again, kept in a file.</summary>
	public class ReportList
	{
		[XmlArrayItem(typeof(string))]
		public ArrayList Ids = new ArrayList();

		private string file;

		public ReportList() {}

		public ReportList(string file)
		{
			this.file = file;
		}

		/// <summary>Reads the file; a missing or unreadable one is an empty list.</summary>
		public void Load()
		{
			Ids = ((ReportList) FastXmlSerializer.Load(file, typeof(ReportList), DeserializeErrorStrategy.UseDefault)).Ids;
		}

		public bool Contains(string id)
		{
			return Ids.Contains(id);
		}

		public void Add(string id)
		{
			if (!Ids.Contains(id))
				Ids.Add(id);
		}

		public void Save()
		{
			FastXmlSerializer.Save(file, this);
		}
	}
}
