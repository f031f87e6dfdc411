/*
 * Defines an exception that wraps a message and its cause, and a serializable table that maps keys
 * to DateTime values.
 */
namespace Chrome.Indexing {
	using System;
	using System.Windows.Forms;
	using Rennonor.Diagnostics;
	using Rennonor.Exceptions;
	using Rennonor.Xml;
	using Rennonor.Collections ;

	public class FsCollectionException : RennonorException {
		public FsCollectionException(string msg, Exception inner): base(msg, inner) {}
	}

	// High water table
	public class HighWaterTable {
		public XmlSerializableHashtable InnerTable = new XmlSerializableHashtable();
		public HighWaterTable() { }

		/// <summary>
		/// A missing key reads as DateTime.MinValue without adding an entry, while setting a key
		/// adds it or overwrites it.
		/// </summary>
		public DateTime this[object key] {
			get {
				if(InnerTable.Contains(key))
					return (DateTime) InnerTable[key];
				else
					return DateTime.MinValue;
			}
			set {
				InnerTable[key] = value;
			}
		}
		public void Clear() {
			InnerTable.Clear();
		}
	}
}
