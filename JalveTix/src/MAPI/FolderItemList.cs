/*
 * Enumerates the items of one MAPI folder, given its name, entry id and store id. The list builds
 * one Properties set that asks for entryId and entryIdFromTable. Each GetEnumerator call makes a
 * new ItemEnumerator over a MAPITableEnumerator that shares that set, and each table row becomes a
 * FolderItem holding an entry id.
 */
using System;
using System.Collections;

namespace JalveTix.MAPI
{
	public class FolderItemList
	{

		public FolderItemList(  string folderName, string entryId, string storeId)
		{
			m_folderName = folderName;
			m_entryId = entryId;
			m_storeId = storeId;

			m_props = new Properties(m_storeId, m_entryId);
			m_props.Add("entryId");
			m_props.Add("entryIdFromTable");
		}
		//-------
		// the ilist stuff
		//-------

		public System.Collections.IEnumerator GetEnumerator()
		{
			return new ItemEnumerator(m_props, m_folderName, m_storeId, m_entryId);
		}
		//-------
		// the mapi enumerator
		//-------

		private class ItemEnumerator: System.Collections.IEnumerator
		{
			private MAPITableEnumerator m_mapiTableEnumerator;
			private Properties          m_props;
			private object              m_current;

			//-------------

			public ItemEnumerator(Properties props, string folderName, string storeId, string entryId)
			{
				m_props             = props;
				m_mapiTableEnumerator = new MAPITableEnumerator(folderName, storeId, entryId, props, DateTime.MinValue);

				Reset();
			}
			//---------

			public void Reset()
			{
				m_mapiTableEnumerator.Reset();
			}
			//---------

			public object Current
			{
				get { return m_current;}
			}
			//---------

			public bool MoveNext()
			{
				// Current stays null before the first successful MoveNext and keeps the last item
				// once the table ends.
				bool more = m_mapiTableEnumerator.MoveNext();

				if (more)
					m_current = new FolderItem(m_mapiTableEnumerator.Current, m_props);

				return more;
			}
		}

		private string m_folderName;
		private string m_entryId;
		private string m_storeId;
		private Properties m_props;
	}

	//----------------------
	// items in the list
	//----------------------

	public class FolderItem
	{
		public FolderItem(object  MAPIRow, Properties props)
		{
			object[] row = (object[])MAPIRow;
			// The table's entry id is preferred; when it is null or empty, the row's entryId
			// column is used instead.
			entryId = props.ExtractStringFromTable("entryIdFromTable" , ref row);
			if (entryId == null || entryId.Length == 0)
				entryId           = props.ExtractStringFromTable("entryId" , ref row);
		}

		public string EntryId { get { return entryId;}}
		private string entryId;
	}
}
