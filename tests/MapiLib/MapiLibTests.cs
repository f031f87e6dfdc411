/*
 * TestStore builds a mail store on disk: a fresh temporary folder, a store.ini naming the user and
 * a unique profile, and two inbox mails. One mail is plain; the other is multipart, with a Cc
 * header and a text attachment. The constructor resets MapiSession and points MAILHOST_STORE at
 * the new root. Dispose resets the session again, clears the variable and deletes the folder. Mail
 * writes further .eml files into any folder on request. MapiLibTests creates a store for each test
 * and checks MapiSession, folder rows, items, sending, deletion, saving and named properties,
 * finding items through the client's object model.
 */
using System;
using System.IO;
using System.Linq;
using MapiLib;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Tests.MapiLib
{
	/// <summary>
	/// A mail store of a few .eml files in a fresh folder, opened by the stand-in through
	/// MAILHOST_STORE the way a process without a running host opens it.
	/// </summary>
	public class TestStore : IDisposable
	{
		/// <summary>
		/// A random name under the temp path, created immediately, so each store gets its own
		/// folder.
		/// </summary>
		public readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		/// <summary>A profile of its own, so that each store has its own options and data.</summary>
		public readonly string Profile = "Test " + Guid.NewGuid().ToString("N").Substring(0, 8);

		public TestStore()
		{
			// One key=value line per setting, read back below as the session's user name, address
			// and profile.
			File.WriteAllText(Path.Combine(Root, "store.ini"), "UserName=Pat Doe\nUserAddress=pat@example.com\nProfileName=" + Profile + "\n");
			Mail("Inbox", "lunch.eml", "Lunch on Friday", "Sam Lee <sam@example.com>", "Pat Doe <pat@example.com>", "Shall we try the new place?", new DateTime(2024, 3, 1));
			Mail("Inbox", "budget.eml", "Budget review", "Kim Ray <kim@example.com>", "Pat Doe <pat@example.com>", "Numbers attached.", new DateTime(2024, 5, 10),
				"Cc: Sam Lee <sam@example.com>\r\n", "notes.txt", "first quarter figures");
			// Clears any session left over from an earlier store before the variable points at
			// this one.
			MapiSession.Cleanup();
			Environment.SetEnvironmentVariable("MAILHOST_STORE", Root);
		}

		public string Mail(string folder, string name, string subject, string from, string to, string body, DateTime modified,
			string extraHeaders = "", string attachment = null, string attachmentText = null)
		{
			string dir = Directory.CreateDirectory(Path.Combine(Root, folder)).FullName;
			// Each header ends in CRLF, and extraHeaders must bring its own. Date uses the RFC
			// 1123 "r" format.
			string headers = "From: " + from + "\r\nTo: " + to + "\r\n" + extraHeaders + "Subject: " + subject + "\r\nDate: " + modified.ToString("r") + "\r\n";
			// Without an attachment, the mail is a single text part. With one, it becomes
			// multipart/mixed with boundary b1: a body part, then a part whose name and filename
			// are both the attachment name.
			string text = attachment == null ? headers + "Content-Type: text/plain\r\n\r\n" + body + "\r\n"
				: headers + "MIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n--b1\r\nContent-Type: text/plain\r\n\r\n" + body
					+ "\r\n--b1\r\nContent-Type: text/plain; name=\"" + attachment + "\"\r\nContent-Disposition: attachment; filename=\"" + attachment
					+ "\"\r\n\r\n" + attachmentText + "\r\n--b1--\r\n";
			string file = Path.Combine(dir, name);
			File.WriteAllText(file, text);
			// Creation and write times are set to the mail date, so the file times agree with the
			// Date header.
			File.SetCreationTime(file, modified);
			File.SetLastWriteTime(file, modified);
			return file;
		}

		public Outlook.MAPIFolder Folder(Outlook.OlDefaultFolders which)
		{
			// Each call creates a new client application object and reads the default folder from
			// its session.
			return new Outlook.ApplicationClass().Session.GetDefaultFolder(which);
		}

		public void Dispose()
		{
			MapiSession.Cleanup();
			Environment.SetEnvironmentVariable("MAILHOST_STORE", null);
			Directory.Delete(Root, true);
		}
	}

	[Collection("store")]
	public class MapiLibTests : IDisposable
	{
		readonly TestStore store = new TestStore();

		public void Dispose() { store.Dispose(); }

		[Fact]
		public void CurrentSessionGivesProfileUserNameAndAddress()
		{
			MapiSession session = MapiSession.CurrentSession;
			Assert.Equal(store.Profile, session.CurrentProfileName);
			Assert.Equal("Pat Doe", session.CurrentUserName);
			Assert.Equal("pat@example.com", session.CurrentUserEmail);
			// Repeated reads of CurrentSession return the same instance.
			Assert.Same(session, MapiSession.CurrentSession);
		}

		[Fact]
		public void FolderRowsHoldTypedValuesInColumnOrderAndRestrictKeepsNewerMails()
		{
			Outlook.MAPIFolder inbox = store.Folder(Outlook.OlDefaultFolders.olFolderInbox);
			using (MapiFolder folder = MapiSession.CurrentSession.GetFolderFromId(inbox.StoreID, inbox.EntryID))
			{
				// subject, entry id, modification time, size, has attachments
				folder.Fields = new uint[] { 0x0037001E, 0x0FFF0102, 0x30080040, 0x0E080003, 0x0E1B000B };
				folder.GoToFirst();
				// GetRows(256) reads up to 256 rows from the current position, each an object[] in
				// Fields order. Two mails give two rows, and a further read at the end gives none.
				object[] rows = (object[]) folder.GetRows(256);
				Assert.Equal(2, rows.Length);
				object[] budget = rows.Cast<object[]>().Single(r => (string) r[0] == "Budget review");
				Assert.IsType<string>(budget[1]);
				// The time comes back in UTC and converts to the local mail date.
				Assert.Equal(new DateTime(2024, 5, 10), ((DateTime) budget[2]).ToLocalTime());
				Assert.True((int) budget[3] > 0);
				Assert.Equal(true, budget[4]);
				Assert.Empty((object[]) folder.GetRows(256));

				// Restrict keeps only mails newer than the given UTC time; GoToFirst rewinds
				// before reading again.
				folder.Restrict = new DateTime(2024, 4, 1, 0, 0, 0, DateTimeKind.Utc);
				folder.GoToFirst();
				rows = (object[]) folder.GetRows(256);
				Assert.Single(rows);
				Assert.Equal("Budget review", ((object[]) rows[0])[0]);
			}
		}

		[Fact]
		public void ItemGivesRecipientsSubjectBodyAndAttachments()
		{
			Outlook.MAPIFolder inbox = store.Folder(Outlook.OlDefaultFolders.olFolderInbox);
			Outlook.MailItem mail = Enumerate(inbox).First(m => m.Subject == "Budget review");
			using (MapiItem item = MapiSession.CurrentSession.GetItemFromId(inbox.StoreID, mail.EntryID))
			{
				Assert.Equal("Budget review", item.Subject);
				Assert.Contains("Pat Doe", item.To);
				Assert.Contains("Sam Lee", item.Cc);
				Assert.Equal("Kim Ray", item.SenderName);
				Assert.Contains("Numbers attached.", item.Body);
				// The item's indexer returns its attachments as an array.
				MapiAttachment[] attachments = item[32];
				Assert.Single(attachments);
				Assert.Equal("notes.txt", attachments[0].Filename);
				Assert.Equal("txt", attachments[0].Extension);
				Assert.Contains("first quarter figures", attachments[0].Body);
				// Maps a display name on the item to the bare address.
				Assert.Equal("pat@example.com", item.GetRecipientEmail("Pat Doe"));
			}
		}

		static System.Collections.Generic.IEnumerable<Outlook.MailItem> Enumerate(Outlook.MAPIFolder folder)
		{
			Outlook.Items items = folder.Items;
			// Walks the items with GetFirst and GetNext until null, casting each to a mail item.
			for (object item = items.GetFirst(); item != null; item = items.GetNext())
				yield return (Outlook.MailItem) item;
		}

		[Fact]
		public void SentMessageLandsInSentItems()
		{
			MapiMail mail = MapiSession.CurrentSession.CreateMessage();
			mail.To = "sam@example.com";
			mail.Subject = "Minutes";
			mail.Body = "See you all next week.";
			// Send puts the mail into Sent Items, where the object model reads it back as the only
			// item.
			mail.Send();
			mail.Dispose();
			Outlook.MailItem sent = Enumerate(store.Folder(Outlook.OlDefaultFolders.olFolderSentMail)).Single();
			Assert.Equal("Minutes", sent.Subject);
			Assert.Contains("sam@example.com", sent.To);
			Assert.Contains("See you all next week.", sent.Body);
		}

		[Fact]
		public void DeleteRemovesTheItemForGoodAndUnknownIdsFail()
		{
			Outlook.MAPIFolder inbox = store.Folder(Outlook.OlDefaultFolders.olFolderInbox);
			Outlook.MailItem lunch = Enumerate(inbox).First(m => m.Subject == "Lunch on Friday");
			using (MapiItem item = MapiSession.CurrentSession.GetItemFromId(inbox.StoreID, lunch.EntryID))
				item.Delete();
			Assert.DoesNotContain(Enumerate(store.Folder(Outlook.OlDefaultFolders.olFolderInbox)), m => m.Subject == "Lunch on Friday");
			Assert.Empty(Enumerate(store.Folder(Outlook.OlDefaultFolders.olFolderDeletedItems)));

			// The deleted item's id no longer resolves, and unknown folder and store ids throw
			// MapiException too.
			Assert.Throws<MapiException>(() => MapiSession.CurrentSession.GetItemFromId(inbox.StoreID, lunch.EntryID));
			Assert.Throws<MapiException>(() => MapiSession.CurrentSession.GetFolderFromId(inbox.StoreID, "00FF"));
			Assert.Throws<MapiException>(() => MapiSession.CurrentSession.GetStoreFromId("ABCD"));
		}

		[Fact]
		public void SaveToFileWritesTheMessage()
		{
			Outlook.MAPIFolder inbox = store.Folder(Outlook.OlDefaultFolders.olFolderInbox);
			Outlook.MailItem lunch = Enumerate(inbox).First(m => m.Subject == "Lunch on Friday");
			string file = Path.Combine(store.Root, "saved.msg");
			using (MapiItem item = MapiSession.CurrentSession.GetItemFromId(inbox.StoreID, lunch.EntryID))
				Assert.True(item.SaveToFile(file));
			Assert.Contains("Shall we try the new place?", File.ReadAllText(file));
		}

		[Fact]
		public void NamedPropertiesHaveIdsInTheStore()
		{
			Outlook.MAPIFolder inbox = store.Folder(Outlook.OlDefaultFolders.olFolderInbox);
			uint keywords = MapiSession.CurrentSession.LookupNamedProperty(inbox.StoreID, MapiNamedProperty.Keywords);
			uint email = MapiSession.CurrentSession.LookupNamedProperty(inbox.StoreID, MapiNamedProperty.Email1EmailAddress);
			// Checks that a named-property id is at or above 0x80000000 with its low 16 bits
			// clear, and that two different names get different ids.
			Assert.True(keywords >= 0x80000000u && (keywords & 0xFFFF) == 0);
			Assert.NotEqual(keywords, email);
		}
	}
}
