/*
 * Drives the options dialog of the add-in that HostTest starts. The dialog is opened through
 * ChromeBar.OptionsAction, messages are pumped so the form appears, and then controls are found by
 * name, set, and their buttons clicked. One test checks that OK writes the options file and hides
 * the tray icon, which it reads through private members by reflection. The other checks that
 * Cancel leaves the file exactly as it was, and that a folder added with OK is indexed and then
 * found from the search form.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Chrome;
using Chrome.Configuration;
using Chrome.UI;
using Tests.MapiLib;
using Xunit;

namespace Tests.Chrome
{
	/// <summary>The options dialog, opened as the tray and the toolbar open it.</summary>
	[Collection("store")]
	public class OptionsTests : HostTest
	{

		static OptionsForm Open()
		{
			// Pump lets the form show before OpenForms is searched; Single fails if none or more
			// than one is open.
			ChromeBar.OptionsAction();
			StartTests.Pump();
			return Application.OpenForms.OfType<OptionsForm>().Single();
		}

		/// <summary>
		/// Searches child controls at any depth; Single fails if the name is missing or repeated.
		/// </summary>
		static T Find<T>(Form form, string name) where T : Control
		{
			return (T) form.Controls.Find(name, true).Single();
		}

		string OptionsFile
		{
			get { return new AddInInfo().OptionsFile; }
		}

		[Fact]
		public void OkSavesTheOptionsAndTheTrayIconGoes()
		{
			OptionsForm form = Open();
			// A second open must bring back the same dialog, not add another.
			ChromeBar.OptionsAction();
			Assert.Single(Application.OpenForms.OfType<OptionsForm>());
			Assert.True(Find<CheckedListBox>(form, "listMailFolders").Items.Count >= 4);
			Find<CheckBox>(form, "checkBoxTrayIcon").Checked = false;
			Find<Button>(form, "buttonOK").PerformClick();
			StartTests.Pump();
			Assert.False(form.Visible);
			Assert.Contains("<ShowSysTrayIcon>false</ShowSysTrayIcon>", File.ReadAllText(OptionsFile));
			// The tray icon is private to SysTray, which is itself reached through a private AddIn
			// property, so both are read by reflection.
			NotifyIcon tray = (NotifyIcon) typeof(SysTray).GetField("sysTrayIcon", BindingFlags.NonPublic | BindingFlags.Instance)
				.GetValue(typeof(AddIn).GetProperty("SysTray", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AddIn.Me));
			Assert.False(tray.Visible);
		}

		[Fact]
		public void AFolderOfFilesAddedIsIndexedAndCancelChangesNothing()
		{
			string files = Directory.CreateDirectory(Path.Combine(store.Root + "-files")).FullName;
			File.WriteAllText(Path.Combine(files, "notes.txt"), "Quarterly stocktake on Monday.");
			try
			{
				// Saving first puts the current options in the file, so the comparison after
				// Cancel is made against a known file.
				AddIn.Me.Options.Save();
				string before = File.ReadAllText(OptionsFile);
				OptionsForm form = Open();
				Find<TextBox>(form, "textFileFolder").Text = files;
				Find<Button>(form, "buttonAdd").PerformClick();
				// Stemming is flipped as well, so Cancel must also discard a changed checkbox.
				Find<CheckBox>(form, "checkBoxStemming").Checked = !AddIn.Me.Options.UseStemming;
				Find<Button>(form, "buttonCancel").PerformClick();
				Assert.Equal(before, File.ReadAllText(OptionsFile));

				form = Open();
				Find<TextBox>(form, "textFileFolder").Text = files;
				Find<Button>(form, "buttonAdd").PerformClick();
				Find<Button>(form, "buttonOK").PerformClick();
				AddIn.Me.Indexer.Start(false);
				Stopwatch watch = Stopwatch.StartNew();
				while (!AddIn.Me.Indexer.IsIdle && watch.Elapsed < TimeSpan.FromSeconds(60))
					Application.DoEvents();
				AddIn.Me.SearchForm.Wakeup("stocktake");
				// The single result's second column holds the file name.
				Assert.Equal("notes.txt", AddIn.Me.SearchForm.Results.Items.Cast<ListViewItem>().Single().SubItems[1].Text);
			}
			finally
			{
				Directory.Delete(files, true);
			}
		}
	}
}
