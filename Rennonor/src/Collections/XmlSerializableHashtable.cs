/*
 * Wraps a Hashtable so that it can be written to and read from XML. The indexer is marked
 * XmlIgnore, so the contents travel through Entries instead: its getter copies every pair out into
 * an array, and its setter empties the table and refills it from an array. All other members pass
 * straight through to the inner table.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Rennonor.Collections
{
	public class XmlSerializableHashtable
	{
		/// <summary>
		/// Plain key/value holder with a parameterless constructor and read-write properties, the
		/// shape Entries needs in order to copy pairs in and out.
		/// </summary>
		public class Entry
		{
			private object entryKey;
			private object entryValue;

			public Entry()
			{
			}

			public Entry(object entryKey, object entryValue)
			{
				this.entryKey = entryKey;
				this.entryValue = entryValue;
			}

			public object EntryKey
			{
				get{ return this.entryKey; }
				set{ this.entryKey = value; }
			}

			public object EntryValue
			{
				get{ return this.entryValue; }
				set{ this.entryValue = value; }
			}

		}

		private Hashtable ht;

		public XmlSerializableHashtable()
		{
			this.ht = new Hashtable();
		}

		/// <summary>
		/// Keeps the given table itself rather than a copy, so changes made through this wrapper
		/// and through the caller's reference are seen by both.
		/// </summary>
		public XmlSerializableHashtable(Hashtable ht)
		{
			this.ht = ht;
		}

		public Hashtable InnerHashtable
		{
			get{ return ht; }
		}

		public void Clear()
		{
			ht.Clear();
		}

		public void Remove(object key)
		{
			ht.Remove(key);
		}

		[XmlIgnore()]
		public object this[object key]
		{
			get{ return ht[key]; }
			set{ ht[key] = value; }
		}

		public int Count
		{
			get{ return ht.Count; }
		}

		public ICollection Keys
		{
			get{ return ht.Keys; }
		}

		public ICollection Values
		{
			get{ return ht.Values; }
		}

		public bool Contains(object key)
		{
			return ht.Contains(key);
		}

		public bool ContainsKey(object key)
		{
			return ht.ContainsKey(key);
		}

		public bool ContainsValue(object value)
		{
			return ht.ContainsValue(value);
		}

		public IDictionaryEnumerator GetEnumerator()
		{
			return ht.GetEnumerator();
		}

		public Entry[] Entries
		{  
			get
			{
				Entry[] entries = new Entry[ht.Count];

				int i = 0;

				foreach(DictionaryEntry entry in ht)
					entries[i++] = new Entry(entry.Key, entry.Value);

				return entries;
			}

			set
			{
				Entry[] entries = value;
				// The clear and refill happen under the table's SyncRoot, so other code that locks
				// SyncRoot never sees a half-filled table; a duplicate key in the array makes
				// Hashtable.Add throw partway, leaving only the earlier entries in place, and a
				// null array leaves the table empty.
				lock(ht.SyncRoot)
				{
					ht.Clear();

					if (entries != null)
						foreach(Entry entry in entries)
							ht.Add(entry.EntryKey, entry.EntryValue);
				}
			}
		}

	} // XmlSerializableHashtable
}
