/*
 * Builds the column list for a MAPI table and extracts typed values from the returned rows by
 * property name. The constructor fills AllProperties with a tag for every known name, putting a
 * property id in the upper 16 bits and a type code in the lower 16, and looks up store-specific
 * ids for named properties. Add selects names in order, so the n-th added name becomes column n in
 * both GetProps and FindIndex. The Extract methods catch every exception, returning an empty or
 * default value for a missing column, a wrong value type or an out-of-range index.
 */
using System;
using System.Collections;
using Rennonor.Diagnostics;


namespace JalveTix.MAPI
{
	//	Maintains a list of properties
	public class Properties 
	{
		// Define all properties (note: can possibly replace with a file)
		// You can find out what these numbers are in MAPIDEFS.H

		public Hashtable AllProperties;

		/// <summary>
		/// Type codes that go into the low 16 bits of each tag.
		/// </summary>
		private const uint PT_LONG = 0x0003;
		private const uint PT_BOOLEAN = 0x000B;
		private const uint PT_STRING8 = 0x001E;
		private const uint PT_SYSTIME = 0x0040;
		private const uint PT_BINARY = 0x0102;
		private const uint PT_MV_STRING8 = 0x101E;

		/// <summary>
		/// Always equals _propMap.Count and supplies the next column index.
		/// </summary>
		private int _numItems;
		private ArrayList _propMap;		// Indices of requested props.  Index[0] means column 0 in MAPI Table is requeted.
		private Hashtable _fieldMap;	// Maps property string to index e.g. "entryID" -> 0.


		public Properties(string storeId, string entryId) 
		{
			MapiLib.MapiSession session = MapiLib.MapiSession.CurrentSession;
			// All available properies in the MAPI collection
			AllProperties = new Hashtable();
			AllProperties.Add("entryId",		(uint)(0x0FFF << 16 | PT_BINARY));
			AllProperties.Add("entryIdFromTable",		(uint)(0x6670 << 16 | PT_BINARY));
			AllProperties.Add("storeEntryId",	(uint)(0x0FFB << 16 | PT_BINARY));
			AllProperties.Add("creationTime",	(uint)(0x3007 << 16 | PT_SYSTIME));
			AllProperties.Add("modificationTime",(uint)(0x3008 << 16 | PT_SYSTIME));
			AllProperties.Add("parentEntryId",	(uint)(0x0E09 << 16 | PT_BINARY));
            AllProperties.Add("size",	        (uint)(0x0E08 << 16 | PT_LONG));
            AllProperties.Add("messageClass", (uint)(0x001A << 16 | PT_STRING8));
			AllProperties.Add("to",				(uint)(0x0E04 << 16 | PT_STRING8));
			AllProperties.Add("cc",				(uint)(0x0E03 << 16 | PT_STRING8));
			AllProperties.Add("bcc",			(uint)(0x0E02 << 16 | PT_STRING8));
			AllProperties.Add("sender",			(uint)(0x0c1a << 16 | PT_STRING8));
			AllProperties.Add("senderEmail",	(uint)(0x0c1f << 16 | PT_STRING8));
			AllProperties.Add("deliveryTime",	(uint)(0x0E06 << 16 | PT_SYSTIME));
			AllProperties.Add("flags",			(uint)(0x0E07 << 16 | PT_LONG));
			AllProperties.Add("hasAttachments", (uint)(0x0E1B << 16 | PT_BOOLEAN));
			// E.g. 0x0037 << 16 | 0x001E gives the tag 0x0037001E.
			AllProperties.Add("subject",		(uint)(0x0037 << 16 | PT_STRING8));
			AllProperties.Add("normalizedSubject",(uint)(0x0E1D << 16 | PT_STRING8));
			AllProperties.Add("body",			(uint)(0x1000 << 16 | PT_STRING8));
			AllProperties.Add("importance",		(uint)(0x0017 << 16 | PT_LONG));

			// These are property tags for Contacts
			AllProperties.Add("displayName",	(uint)(0x3001 << 16 | PT_STRING8));
			AllProperties.Add("companyName",	(uint)(0x3a16 << 16 | PT_STRING8));
			AllProperties.Add("title",			(uint)(0x3a17 << 16 | PT_STRING8));

            // Named-property tags OR the looked-up value with the type; a failed lookup returns 0,
            // leaving only the type bits, which Add then skips.
            AllProperties.Add("emailAddress1",	(LookupNamedProperty(
                        storeId,MapiLib.MapiNamedProperty.Email1EmailAddress) | PT_STRING8)); 
			AllProperties.Add("emailAddress2",	(LookupNamedProperty(
                        storeId,MapiLib.MapiNamedProperty.Email2EmailAddress) | PT_STRING8));
			AllProperties.Add("emailAddress3",	(LookupNamedProperty(
                        storeId,MapiLib.MapiNamedProperty.Email3EmailAddress) | PT_STRING8)); 

            AllProperties.Add("categories",	    (LookupNamedProperty(
                        storeId,MapiLib.MapiNamedProperty.Keywords) | PT_MV_STRING8)); 

			AllProperties.Add("workPhone",	    (uint)(0x3a08 << 16 | PT_STRING8)); 
			AllProperties.Add("homePhone",	    (uint)(0x3a09 << 16 | PT_STRING8));
			AllProperties.Add("cellPhone",	    (uint)(0x3a1c << 16 | PT_STRING8)); 
			AllProperties.Add("workAddress",	(LookupNamedProperty(
                        storeId,MapiLib.MapiNamedProperty.WorkAddress) | PT_STRING8)); 
			AllProperties.Add("homeAddress",	(LookupNamedProperty(
                        storeId,MapiLib.MapiNamedProperty.HomeAddress) | PT_STRING8));
			AllProperties.Add("otherAddress",	(LookupNamedProperty(
                        storeId,MapiLib.MapiNamedProperty.OtherAddress) | PT_STRING8)); 
		
			// Calendar items
			AllProperties.Add("startTime",	(LookupNamedProperty(
                        storeId,MapiLib.MapiNamedProperty.AppointmentStartWhole) | PT_SYSTIME)); 

			_propMap = new ArrayList();
			_fieldMap = new Hashtable();
			_numItems = 0;
		}

		/// <summary>
		/// A duplicate name is ignored; an unknown name throws ApplicationException.
		/// </summary>
		public void Add(string item) 
		{
			// Check if already added
			if(_fieldMap[item] != null)
				return;

			if(AllProperties[item] == null) {
				throw new ApplicationException("MAPI.Properties Property Does Not Exist");
			}

			// A tag whose id half is zero, such as a failed named-property lookup giving 0 |
			// PT_STRING8 = 0x0000001E, is left out, so FindIndex returns -1 and extraction gives
			// the default.
			if(( (uint)AllProperties[item] & 0xFFFF0000) == 0)
				return;


			// The index is taken before the increment, so the first added name gets column 0.
			int newIndex = _numItems++;
			_propMap.Add((uint)AllProperties[item]);
			_fieldMap[item] = newIndex;
		}

		public uint[] GetProps() 
		{
			// The array follows Add order; this is the column set handed to the folder table.
			return (uint[])_propMap.ToArray(typeof(uint));
		}

		/// <summary>
		/// Returns -1 for names never added or skipped by Add.
		/// </summary>
		public int FindIndex(string name) 
		{
			if(this._fieldMap.ContainsKey(name))
				return (int)_fieldMap[name];
			return -1;
		}

		public string ExtractStringFromTable(string name, ref object[] row) 
		{
			string s;
			
			try 
			{
				int idx = FindIndex(name);
				// The value must be exactly a string; anything else, or an index outside the row,
				// gives "".
				if(idx >= 0 && row[idx] != null && row[idx].GetType() == typeof(string)) 
					s = (string)row[idx];
				else
					s = "";
			}
			catch 
			{
				s = "";
			}
			return s;
		}

		public string[] ExtractStringArrayFromTable(string name, ref object[] row) 
		{
			string[] s;
			try 
			{
				int idx = FindIndex(name);
				if(idx >= 0 && row[idx] != null && row[idx].GetType() == typeof(object[])) 
				{ 
					object [] tmparr = (object[])row[idx];
					int length = tmparr.Length;
					// Only 1 to 1023 elements are accepted; empty or larger arrays give null, and
					// a non-string element makes the cast throw, which also gives null.
					if(tmparr.Length > 0 && tmparr.Length < 1024) 
					{
						s = new string[length];
						for(int i=0;i<length;i++)
							s[i] = (string)tmparr[i];
					}
					else
					{
						Log.Debug("Unexpected array size extracting array from table.  Skip");
						s = null;
					}
				}
				else
					s = null;
			}
			catch 
			{
				s = null;
			}
			return s;
		}


		public DateTime ExtractDateFromTable(string name, ref object[] row) 
		{
			// MinValue signals a missing date; MAPIItem.SetDateTime tests for it.
			DateTime fullDateUTC = DateTime.MinValue;
			try 
			{
				int idx = FindIndex(name);
				if(idx >= 0 && row[idx] != null && row[idx].GetType() == typeof(DateTime)) 
					fullDateUTC = (DateTime)row[idx];
			}
			catch 
			{
			}
			return fullDateUTC;
		}
		
		public int ExtractIntFromTable(string name, ref object[] row) 
		{
			int r;
			try 
			{
				int idx = FindIndex(name);
				// Only an exact Int32 is accepted; anything else gives 0.
				if(idx >= 0 && row[idx] != null && row[idx].GetType() == typeof(Int32)) 
					r = (int)row[idx];
				else
					r = 0;
			}
			catch 
			{
				r = 0;
			}
			return r;
		}
		
		public bool ExtractBoolFromTable(string name, ref object[] row) 
		{
			bool r;
			try 
			{
				int idx = FindIndex(name);
				// Only an exact bool is accepted; anything else gives false.
				if(idx >= 0 && row[idx] != null && row[idx].GetType() == typeof(bool)) 
					r = (bool)row[idx];
				else
					r = false;
			}
			catch 
			{
				r = false;
			}
			return r;
		}

        public object[] ExtractObjectArrayFromTable(string name, ref object[] row) 
		{
			object[] r;
			try 
			{
				int idx = FindIndex(name);
				// null unless the column holds an object[].
				if(idx >= 0 && row[idx] != null && row[idx].GetType() == typeof(object[]) ) 
					r = (object[])row[idx];
				else
					r = null;
			}
			catch 
			{
				r = null;
			}
			return r;
		}



		// Named properties like categories have no fixed tag; their ids are
		// looked up in the store at runtime.  Returns 0 if the lookup fails.
		private uint LookupNamedProperty(string storeId, MapiLib.MapiNamedProperty prop)
		{
			// Any exception from the session, including a missing session, gives 0.
			uint id;
			try
			{
				MapiLib.MapiSession mapiSession = MapiLib.MapiSession.CurrentSession;
				id = mapiSession.LookupNamedProperty(storeId, prop);
			}
			catch
			{
				id = 0;
			}

			return id;
		}

	}

}
