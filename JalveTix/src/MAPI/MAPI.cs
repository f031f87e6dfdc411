/*
 * Lists the recipients of messages in the default Sent Items folder, one Recipient per row of that
 * folder's MAPI table. SentItemRecipients reads the folder's entry and store IDs once, at
 * construction. It also builds one Properties column list, which every enumerator and Recipient
 * shares. Each GetEnumerator call opens a fresh MAPITableEnumerator, and each row it yields
 * becomes a Recipient that can later reopen its message through the current MapiLib session.
 */
namespace JalveTix.MAPI
{
	using System;
	using System.Collections;
	using System.Diagnostics;
	using JalveTix.Objects;
	using Rennonor;
	using Log = Rennonor.Diagnostics.Log;
	
	public class SentItemRecipients
	{
		NameSpace _nsObj;
		private string _entryId;
		private string _storeId;
		private Properties _props;
		/// <summary>
		/// Adapts MAPITableEnumerator to IEnumerator: MoveNext advances the table and, on success,
		/// wraps the raw row in a new Recipient that Current then returns.
		/// </summary>
		private class RecipientEnumerator : IEnumerator
		{
			private SentItemRecipients outer;
			private MAPITableEnumerator mapiTableEnumerator;
			private object current;

			public RecipientEnumerator(SentItemRecipients outer, string folderName, string storeId, string entryId, Properties props, DateTime filter)
			{
				this.outer = outer;
				mapiTableEnumerator = new MAPITableEnumerator(folderName, storeId, entryId, props, filter);
				Reset();
			}

			public void Reset()
			{
				mapiTableEnumerator.Reset();
			}
			public object Current
			{
				get { return current; }
			}

			public bool MoveNext()
			{
				bool success = mapiTableEnumerator.MoveNext();
				if (success)
					current = new Recipient(mapiTableEnumerator.Current, outer._props);
				return success;
			}

		}

		public  SentItemRecipients(NameSpace nsObj)
		{
			_nsObj = nsObj;
			// The folder wrapper is disposed as soon as its IDs are copied; only the two ID
			// strings are kept.
			using (Folder folder = nsObj.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderSentMail))
			{
				_entryId = folder.EntryID;
				_storeId = folder.StoreID;
			}

			// These four column names are exactly the ones Recipient reads from each row.
			_props = new Properties(_storeId, _entryId);
			_props.Add("to");
			_props.Add("entryId");
			_props.Add("storeEntryId");
			_props.Add("entryIdFromTable");
		}
		
		~SentItemRecipients()
		{
		}
		
		public IEnumerator GetEnumerator()
		{
			return new RecipientEnumerator(this, "Sent Items", _storeId, _entryId, _props, DateTime.MinValue);
		}
	}

	public class Recipient
	{
		string recipientName;
		string entryId;
		string storeId;

		public Recipient(object MAPIRow, Properties props)
		{
			object[] rowProps = (object[]) MAPIRow;
			recipientName = props.ExtractStringFromTable("to", ref rowProps);
			entryId = props.ExtractStringFromTable("entryIdFromTable", ref rowProps);
			// The table's entry ID is preferred; the entryId column is used only when that one is
			// null or empty.
			if (entryId == null || entryId.Length == 0)
				entryId = props.ExtractStringFromTable("entryId", ref rowProps);
			storeId = props.ExtractStringFromTable("storeEntryId", ref rowProps);

			// If we hit the character length limit, Outlook gets confused and ends the recipient
			// name with two semicolons, instead of one. Just remove the bad semicolon and hope
			// that Outlook doesn't try to undo our changes.
			if (this.Name.Length == 255)
			{
				int lastSemicolon = this.Name.LastIndexOf(';');
				if (lastSemicolon > 0)
					recipientName = this.Name.Substring(0, lastSemicolon);
			}
		}

		public string Name
		{
			get { return recipientName; }
		}

		public string EntryId
		{
			get { return entryId; }
		}

		public string StoreId
		{
			get { return storeId; }
		}

		/// <summary>
		/// Returns the address wrapped as &lt;address&gt; when the message is found and has one. If
		/// the message is found but the lookup gives null or empty, that value is returned as is.
		/// If the item is null or anything throws, name comes back unchanged.
		/// </summary>
		public string GetRealEmailAddress(JalveTix.Objects.NameSpace ns, string name)
		{
			try
			{
				MapiLib.MapiSession mapiSession = MapiLib.MapiSession.CurrentSession;
				using (MapiLib.MapiItem mapiItem = mapiSession.GetItemFromId(this.storeId, this.entryId))
				{
					if (null != mapiItem)
					{
						string real = mapiItem.GetRecipientEmail(name);
						if (null != real && real.Length > 0)
							real = string.Format("<{0}>", real);
						return real;
					}
				}
			}
			catch (Exception e)
			{
				Log.Debug("Exception during GetRealEmailAddress(): " + e.ToString());
			}
			
			return name;
		}

	}

}
