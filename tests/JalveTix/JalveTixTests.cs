/*
 * Tests the JalveTix object layer over a TestStore. Each test uses a NameSpace opened from a fresh
 * ApplicationObject and checks default folders, filtered item lists, item actions, raw MAPI lists,
 * sending, sent-item recipients, store lookups and command bars against the mails the store wrote.
 * Dispose closes every open form, runs NameSpace.Cleanup, disposes the application and finally
 * deletes the store directory. Find returns the first item with an exactly equal subject, or null
 * when there is none; the tests use that null to show an item was moved or deleted.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using JalveTix;
using JalveTix.AddIns;
using JalveTix.MAPI;
using JalveTix.Objects;
using Tests.MapiLib;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Tests.JalveTix
{
	[Collection("store")]
	public class JalveTixTests : IDisposable
	{
		readonly TestStore store = new TestStore();
		/// <summary>
		/// Created for each test along with the store; ns is opened from it in the constructor.
		/// </summary>
		readonly ApplicationObject app = ApplicationObject.CreateApplication();
		readonly NameSpace ns;

		public JalveTixTests()
		{
			ns = app.OpenNameSpace();
		}

		public void Dispose()
		{
			foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
				form.Close();
			NameSpace.Cleanup();
			app.Dispose();
			store.Dispose();
		}

		Item Find(Folder folder, string subject)
		{
			foreach (Item item in folder.Items)
				if (item.Subject == subject)
					return item;
			return null;
		}

		[Fact]
		public void NameSpaceGivesDefaultFoldersAndTheUser()
		{
			using (Folder inbox = ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox))
			using (Folder again = ns.GetFolderFromID(inbox.EntryID, inbox.StoreID))
			{
				Assert.Equal("Inbox", again.Name);
				Assert.Equal(2, again.Items.Count);
			}
			Assert.Equal("Sent Items", ns.SentItems.Name);
			Assert.Equal("Pat Doe", ns.CurrentUserName);
			Assert.Equal("pat@example.com", ns.CurrentUserAddress);
			Assert.Equal(store.Profile, ns.CurrentProfileName);
			// The reported client version is 11.
			Assert.Equal(11, ApplicationObject.CurrentOutlookVersion);
			// An unknown entry id raises the library's COMException.
			Assert.ThrowsAny<global::Rennonor.Exceptions.COMException>(() => ns.GetFolderFromID("00FF", ns.SentItems.StoreID));
		}

		[Fact]
		public void ItemListWithAndWithoutFilterAndItemProperties()
		{
			using (Folder inbox = ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox))
			{
				ItemList items = inbox.Items;
				Assert.Equal(2, items.Cast<Item>().Count());
				// A filter in bracketed-property syntax narrows the list to the single budget
				// mail.
				items.Filter = "[Subject] = 'Budget review'";
				Item budget = items.Cast<Item>().Single();
				Assert.Equal("Kim Ray", budget.SenderName);
				Assert.Equal("kim@example.com", budget.SenderEmail);
				Assert.Contains("Pat Doe", budget.To);
				// Times come back in UTC: the modification time equals the local mail date
				// converted to UTC.
				Assert.Equal(new DateTime(2024, 5, 10).ToUniversalTime(), budget.LastModificationTimeUtc);
				Assert.Equal(DateTimeKind.Utc, budget.SentOnUtc.Kind);
				Assert.True(budget.HasAttachments);
				Assert.Equal("notes.txt", budget.Attachments.Single().FileName);
				Assert.Equal("IPM.Note", budget.MessageClass);
			}
		}

		[Fact]
		public void ItemActionsChangeTheStore()
		{
			using (Folder inbox = ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox))
			using (Folder sent = ns.SentItems)
			{
				// Copy leaves the original, so the lunch mail then exists in both folders.
				Find(inbox, "Lunch on Friday").Copy(sent);
				Assert.NotNull(Find(sent, "Lunch on Friday"));
				// After the move, Sent Items holds the copy and the moved mail, 2 items.
				Find(inbox, "Lunch on Friday").Move(sent);
				Assert.Null(Find(inbox, "Lunch on Friday"));
				Assert.Equal(2, sent.Items.Count);
				// Delete(false) sends one lunch mail to Deleted Items. Delete(true) removes the
				// other outright, so Deleted Items still holds one and Sent Items none.
				Find(sent, "Lunch on Friday").Delete(false);
				Assert.Equal(1, ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderDeletedItems).Items.Count);
				Find(sent, "Lunch on Friday").Delete(true);
				Assert.Equal(0, sent.Items.Count);
				Assert.Equal(1, ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderDeletedItems).Items.Count);

				// Display(false) opens a window titled with the subject.
				Find(inbox, "Budget review").Display(false);
				Assert.Contains(Application.OpenForms.Cast<Form>(), f => f.Text.StartsWith("Budget review"));
			}
		}

		[Fact]
		public void MapiListYieldsAnItemPerMailAndOnlyNewerOnesAfterTheFilter()
		{
			using (Folder inbox = ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox))
			{
				// A raw MAPI list over the inbox; CopyTo fills the two-slot array with MAPIItem
				// objects.
				MAPIList list = new MAPIList(ns, inbox.StoreID, inbox.EntryID);
				object[] copied = new object[2];
				list.CopyTo(copied, 0);
				Assert.All(copied, o => Assert.IsType<MAPIItem>(o));
				MAPIItem[] all = list.Cast<MAPIItem>().ToArray();
				Assert.Equal(2, all.Length);
				MAPIItem budget = all.Single(i => i.Subject == "Budget review");
				Assert.Equal("Kim Ray", budget.SenderName);
				Assert.True(budget.HasAttachments);
				Assert.Contains("Numbers attached.", budget.Body);
				string names, files, exts;
				// Returns the attachment count and passes names, files and extensions back as out
				// strings; the extension string is trimmed before comparing.
				Assert.Equal(1, budget.AttachmentInfo(out names, out files, out exts));
				Assert.Equal("txt", exts.Trim());

				// A new list is used for the filtered pass. FilterUtc lies between the two mail
				// dates, so only the newer budget mail remains.
				list = new MAPIList(ns, inbox.StoreID, inbox.EntryID);
				list.FilterUtc = new DateTime(2024, 5, 1, 0, 0, 0, DateTimeKind.Utc);
				Assert.Equal("Budget review", list.Cast<MAPIItem>().Single().Subject);
			}
		}

		[Fact]
		public void MailIsSentThroughMapiOrShownAsADraft()
		{
			// SendMapi with no window puts the mail straight into Sent Items.
			global::JalveTix.Objects.MailItem.SendMapi(app, "sam@example.com", "Quiet send", "no window", null);
			using (Folder sent = ns.SentItems)
				Assert.NotNull(Find(sent, "Quiet send"));

			string file = Path.Combine(store.Root, "log.txt");
			File.WriteAllText(file, "log lines");
			// SendInteractive returns true and opens a draft window that shows the attached file's
			// name.
			Assert.True(global::JalveTix.Objects.MailItem.SendInteractive(app, "help@example.com", "Draft", "body", "Bugs", new[] { file }));
			Form draft = Application.OpenForms.Cast<Form>().Single(f => f.Text.StartsWith("Draft"));
			Assert.Contains(draft.Controls.Cast<Control>().SelectMany(Texts), t => t.Contains("log.txt"));
		}

		/// <summary>
		/// Yields the text of a control and then of all its descendants, depth first.
		/// </summary>
		static System.Collections.Generic.IEnumerable<string> Texts(Control c)
		{
			yield return c.Text;
			foreach (Control child in c.Controls)
				foreach (string t in Texts(child))
					yield return t;
		}

		[Fact]
		public void SentItemRecipientsGiveRealAddresses()
		{
			// Adds one sent mail, so SentItemRecipients yields exactly one recipient.
			store.Mail("Sent Items", "reply.eml", "Re: Lunch", "Pat Doe <pat@example.com>", "Sam Lee <sam@example.com>", "Yes!", new DateTime(2024, 3, 2));
			ArrayList recipients = new ArrayList();
			foreach (Recipient r in new SentItemRecipients(ns))
				recipients.Add(r);
			Assert.Equal("Sam Lee", ((Recipient) recipients.Cast<Recipient>().Single()).Name);
			// The real address comes back wrapped in angle brackets.
			Assert.Equal("<sam@example.com>", ((Recipient) recipients[0]).GetRealEmailAddress(ns, "Sam Lee"));
		}

		[Fact]
		public void StoreLookupTurnsMapiErrorsIntoStoreException()
		{
			using (Folder inbox = ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox))
			using (Store s = ns.GetStoreFromId(inbox.StoreID))
				Assert.NotNull(s);
			// An unknown store id surfaces as StoreException. The SelfTest run succeeds against
			// this store.
			Assert.Throws<global::Rennonor.Exceptions.StoreException>(() => ns.GetStoreFromId("ABCD"));
			Assert.True(new SelfTest().Run());
		}

		[Fact]
		public void CommandBarOnAnExplorerRaisesClickedAndChanged()
		{
			global::JalveTix.AddIns.Explorer explorer = null;
			bool closed = false;
			app.NewExplorer += e => explorer = e;
			app.Closed += (s, e) => closed = true;
			// Displaying the inbox creates an explorer, which the NewExplorer handler captures
			// within up to 50 pumps.
			ns.Application.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox).Display();
			for (int i = 0; i < 50 && explorer == null; i++)
				Application.DoEvents();
			Assert.NotNull(explorer);

			CommandBar bar = new CommandBar { Name = "Test Bar", Temporary = true };
			CommandBarButton button = new CommandBarButton("Go");
			CommandBarCombo combo = new CommandBarCombo("Find");
			CommandBarPopup popup = new CommandBarPopup("More");
			CommandBarButton inner = new CommandBarButton("Inner");
			// The inner button goes into the popup's own command bar, not the top bar.
			popup.CommandBar.Controls.Add(inner);
			bar.Controls.Add(button);
			bar.Controls.Add(combo);
			bar.Controls.Add(popup);
			combo.AddItem("first", 1);
			int clicks = 0, changes = 0, innerClicks = 0;
			button.Clicked += (s, e) => clicks++;
			inner.Clicked += (s, e) => innerClicks++;
			combo.Changed += (s, e) => changes++;
			// Attaching renders the bar as the only tool strip: button, combo box and drop-down at
			// indices 0 to 2.
			bar.Attach(explorer.CommandBars);

			ToolStrip strip = Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<ToolStrip>()).Single();
			strip.Items[0].PerformClick();
			ToolStripComboBox box = (ToolStripComboBox) strip.Items[1];
			Assert.Equal("first", box.Items[0]);
			box.Text = "words";
			// Enter in the combo raises Changed once and copies the typed text to combo.Text.
			typeof(ToolStripControlHost).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(Keys.Enter) });
			((ToolStripDropDownButton) strip.Items[2]).DropDownItems[0].PerformClick();
			Assert.Equal(1, clicks);
			Assert.Equal(1, changes);
			Assert.Equal("words", combo.Text);
			Assert.Equal(1, innerClicks);

			// Closing the form that holds the strip raises the application's Closed event.
			Application.OpenForms.Cast<Form>().Single(f => f.Controls.Contains(strip)).Close();
			Assert.True(closed);
		}
	}
}
