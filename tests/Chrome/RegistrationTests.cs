/*
 * Tests the add-in's registration state through its public objects and forms. Each test reads or
 * edits the stored RegistrationKey, fills or clicks controls found by name, then checks what
 * RegistrationInfo and the key on disk report. The constructor loads the key before any test
 * changes it. Dispose closes every open form from the Chrome.Registration namespace and writes
 * that key back through KeyStorage, so a moved trial start does not carry over into later tests.
 * The store collection keeps these tests from running in parallel with the other store-based
 * classes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Chrome;
using Chrome.Registration;
using Chrome.Search;
using Rennonor.LicenseKeys;
using Rennonor.Xml;
using Tests.MapiLib;
using Xunit;

namespace Tests.Chrome
{
	/// <summary>The trial, registration and referral, in an unregistered copy started by the host.</summary>
	[Collection("store")]
	public class RegistrationTests : HostTest
	{
		/// <summary>
		/// The key as it stood before the test; Dispose writes it back.
		/// </summary>
		readonly RegistrationKey saved;

		public RegistrationTests()
		{
			saved = RegistrationKey.Load();
		}

		public override void Dispose()
		{
			// ToArray copies the forms first, because closing a form removes it from
			// Application.OpenForms while the loop would still be enumerating it.
			foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Namespace == "Chrome.Registration").ToArray())
				form.Close();
			// The key is restored before base.Dispose tears the host down.
			new KeyStorage("KEY_STORAGE_PASSWORD").Write("k", saved);
			base.Dispose();
		}

		/// <summary>
		/// Backdates the trial start by daysBack days from now and saves it. For example, 15 leaves
		/// 21 - 15 = 6 days of the 21-day trial that the first test shows.
		/// </summary>
		static void MoveTrialStart(int daysBack)
		{
			RegistrationKey key = RegistrationKey.Load();
			key.EvalStart = DateTime.Now.AddDays(-daysBack);
			key.Save();
		}

		/// <summary>
		/// Searches the whole control tree of the form, not just its direct children. Single throws
		/// unless exactly one control has the name, and the cast throws if that control is of
		/// another type.
		/// </summary>
		static T Find<T>(Form form, string name) where T : Control
		{
			return (T) form.Controls.Find(name, true).Single();
		}

		[Fact]
		public void TheTrialBeginsAndAKeyFailingTheChecksumRegistersNothing()
		{
			RegistrationInfo info = AddIn.Me.Registration;
			Assert.False(info.IsRegistered);
			// A fresh copy starts its trial when it first loads, so the start lies within the last
			// day and all 21 days remain.
			Assert.True(DateTime.Now - RegistrationKey.Load().EvalStart < TimeSpan.FromDays(1));
			Assert.Equal(21, info.EvalDaysLeft);
			Assert.False(info.CheckEvaluationOver());

			info.Register();
			Form form = Application.OpenForms.OfType<RegistrationForm>().Single();
			// Precondition for the rest of the test: these ten characters must fail the checksum.
			Assert.False(LicenseKey.VerifyCheckSum("ABCDEFGHJK"));
			Find<TextBox>(form, "boxKey1").Text = "ABCDE";
			Find<TextBox>(form, "boxKey2").Text = "FGHJK";
			// The success label is empty before OK is clicked.
			Assert.Equal("", Find<Label>(form, "labelSuccess").Text);
			Find<Button>(form, "buttonOK").PerformClick();
			// Pumps the message loop so the click's effects have run before the key is reloaded
			// from disk.
			StartTests.Pump();
			Assert.Equal("ABCDEFGHJK", RegistrationKey.Load().Key);
			// The failing key is still stored, yet neither the reloaded key nor the in-memory info
			// counts as registered.
			Assert.False(RegistrationKey.Load().IsRegistered);
			Assert.False(info.IsRegistered);
		}

		[Fact]
		public void TheReminderComesOnceADayAfterTheEvaluationWithTheFreeSearchesUsed()
		{
			RegistrationInfo info = AddIn.Me.Registration;
			// A start 15 days back leaves 6 days, which the reminder text checks below. While the
			// free searches are unused, Ask shows no reminder.
			MoveTrialStart(15);
			info.Ask();
			Assert.Empty(Application.OpenForms.OfType<RegistrationReminder>());
			SearchStats used = new SearchStats();
			// Six searches over six sessions written to the stats file are what make the next Ask
			// show the reminder.
			used.Searches = used.Sessions = 6;
			FastXmlSerializer.Save(AddIn.Me.Options.DataPath("SearchStats.xml"), used);
			info.Ask();
			RegistrationReminder reminder = Application.OpenForms.OfType<RegistrationReminder>().Single();
			Assert.Contains("This is Lookout", Find<Label>(reminder, "labelMessage").Text);
			Assert.Contains("ending in 6 days", Find<Label>(reminder, "labelMessage").Text);
			Assert.False(info.CheckEvaluationOver());
			reminder.Close();
			// A second Ask after the reminder has been closed shows nothing, so the reminder does
			// not repeat within the day.
			info.Ask();
			Assert.Empty(Application.OpenForms.OfType<RegistrationReminder>());
		}

		[Fact]
		public void ReferringFivePeopleRestartsTheEvaluationOnce()
		{
			// Six people, each with one sent mail from three days ago, so the referral list holds
			// six entries.
			string[] people = { "Ann Ash", "Ben Birch", "Cy Cedar", "Di Dale", "Ed Elm", "Flo Fir" };
			foreach (string name in people)
				store.Mail("Sent Items", name.Replace(" ", "") + ".eml", "Hello", "Pat Doe <pat@example.com>",
					name + " <" + name.Split(' ')[0].ToLower() + "@example.com>", "Hi.", DateTime.Now.AddDays(-3));
			// Day 20 of the trial, so a restart shows as a start date moved to now.
			MoveTrialStart(20);
			ReferralForm form = new ReferralForm(false);
			form.Show();
			// Start is called here before the list is read. The form created with true below is
			// only shown and pumped.
			form.Start();
			CheckedListBox list = Find<CheckedListBox>(form, "listPeople");
			Assert.Equal(6, list.Items.Count);
			// With four people checked, Send leaves the folder at its six original mails, so fewer
			// than five referrals send nothing.
			for (int i = 0; i < 4; i++)
				list.SetItemChecked(i, true);
			Find<Button>(form, "buttonSend").PerformClick();
			Assert.Equal(6, Directory.GetFiles(Path.Combine(store.Root, "Sent Items")).Length);
			// A fifth check makes five: the folder goes from 6 to 11 files, one new mail per
			// person, and the trial start jumps to now.
			list.SetItemChecked(4, true);
			Find<Button>(form, "buttonSend").PerformClick();
			string[] sent = Directory.GetFiles(Path.Combine(store.Root, "Sent Items"));
			Assert.Equal(11, sent.Length);
			Assert.Contains(sent.Select(File.ReadAllText), t => t.Contains("To: \"Ed Elm\" <ed@example.com>") && t.Contains("Subject: Have a look at Lookout"));
			Assert.True(DateTime.Now - RegistrationKey.Load().EvalStart < TimeSpan.FromMinutes(1));
			form.Close();

			// Back to day 20 again. Five more referrals send five mails (11 to 16), but the start
			// stays over 19 days back, so the restart happens only once.
			MoveTrialStart(20);
			form = new ReferralForm(true);
			form.Show();
			StartTests.Pump();
			list = Find<CheckedListBox>(form, "listPeople");
			for (int i = 0; i < 5; i++)
				list.SetItemChecked(i, true);
			Find<Button>(form, "buttonSend").PerformClick();
			Assert.Equal(16, Directory.GetFiles(Path.Combine(store.Root, "Sent Items")).Length);
			Assert.True(DateTime.Now - RegistrationKey.Load().EvalStart > TimeSpan.FromDays(19));
		}

		[Fact]
		public void TheReferralWindowClosesOnCancelAndOnEscape()
		{
			ReferralForm form = new ReferralForm(false);
			form.Show();
			form.CancelButton.PerformClick();
			Assert.True(form.IsDisposed);
			form = new ReferralForm(false);
			form.Show();
			// Invokes the protected Form.ProcessDialogKey by reflection to deliver Escape the way
			// the form receives it. The modeless form is disposed afterwards, just as after the
			// cancel click.
			typeof(Form).GetMethod("ProcessDialogKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { Keys.Escape });
			Assert.True(form.IsDisposed);
		}
	}
}
