/*
 * Builds the options dialog by hand and keeps at most one open through ShowOnce and the static
 * current. The constructor lays out the controls with Group and Place, then fills them from the
 * copy: ListCollection walks the collections depth-first, so mailFolders lines up index for index
 * with the checked list. buttonOK_Click reads the controls back into the add-in's options.
 * Existing lets a file folder that was already listed keep its object.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Chrome.Indexing;
using Chrome.UI;

namespace Chrome.Configuration
{
	/// <summary>
	/// The options dialog. It edits a copy of the options; OK puts the changes into the add-in's
	/// options, saves them and so raises their Changed event; Cancel changes nothing. Turning
	/// stemming on or off offers to rebuild the index, which was built with the other analyzer.
	/// </summary>
	public class OptionsForm : ChromeForm
	{
		/// <summary>
		/// The one open dialog, so ShowOnce can bring it forward instead of opening a second.
		/// </summary>
		private static OptionsForm current;

		private readonly Options options;
		private readonly Options edit;
		private readonly CheckedListBox listMailFolders = new CheckedListBox();
		private readonly ListBox listFileFolders = new ListBox();
		private readonly TextBox textFileFolder = new TextBox();
		private readonly CheckBox checkBoxAutomatic = new CheckBox();
		private readonly ComboBox comboUpdateInterval = new ComboBox();
		private readonly ComboBox comboIdleInterval = new ComboBox();
		private readonly CheckBox checkBoxStemming = new CheckBox();
		private readonly CheckBox checkBoxTrayIcon = new CheckBox();
		private readonly CheckBox checkBoxUpdates = new CheckBox();
		private readonly CheckBox checkBoxNotify = new CheckBox();
		private readonly CheckBox checkBoxFeedback = new CheckBox();
		/// <summary>
		/// The mail-folder collections in the order their rows were added to listMailFolders; row i
		/// of the list is entry i here, and buttonOK_Click depends on that match.
		/// </summary>
		private readonly ArrayList mailFolders = new ArrayList();

		/// <summary>Opens the dialog, or brings the open one to the front.</summary>
		public static void ShowOnce()
		{
			// A form opened with Show is disposed when closed, so a closed dialog counts as gone
			// and a new one is built.
			if (current == null || current.IsDisposed)
			{
				current = new OptionsForm(AddIn.Me.Options);
				current.Show();
			}
			current.BringToFront();
			current.Activate();
		}

		public OptionsForm(Options options)
		{
			this.options = options;
			edit = options.Copy();
			// With nothing configured yet, the store's folders are offered, so the lists are not
			// empty. If OK is pressed, they are saved into the options. Without a connected
			// add-in, the lists start empty.
			if (edit.Collections.Count == 0 && AddIn.Me != null)
				edit.Collections.AddRange(DocCollection.StoreFolders(AddIn.Me.NameSpace));
			Text = "{0} Options";

			GroupBox folders = Group("What to index", 8, 8, 420, 250);
			Place(folders, new Label(), "Mail folders:", 8, 18, 200, 16);
			listMailFolders.Name = "listMailFolders";
			listMailFolders.CheckOnClick = true;
			Place(folders, listMailFolders, null, 8, 36, 200, 206);
			Place(folders, new Label(), "Folders of files:", 216, 18, 196, 16);
			listFileFolders.Name = "listFileFolders";
			Place(folders, listFileFolders, null, 216, 36, 196, 120);
			textFileFolder.Name = "textFileFolder";
			Place(folders, textFileFolder, null, 216, 162, 196, 20);
			Button add = new Button();
			add.Name = "buttonAdd";
			add.Click += new EventHandler(buttonAdd_Click);
			Place(folders, add, "&Add", 216, 188, 94, 24);
			Button remove = new Button();
			remove.Name = "buttonRemove";
			remove.Click += delegate
			{
				// SelectedIndex is -1 when no row is selected, and then nothing is removed.
				if (listFileFolders.SelectedIndex >= 0)
					listFileFolders.Items.RemoveAt(listFileFolders.SelectedIndex);
			};
			Place(folders, remove, "&Remove", 318, 188, 94, 24);

			GroupBox indexing = Group("Indexing", 8, 264, 420, 110);
			checkBoxAutomatic.Name = "checkBoxAutomatic";
			Place(indexing, checkBoxAutomatic, "Index &automatically every", 8, 20, 180, 22);
			// The choices are in minutes; for example, 15 becomes a span of 15 minutes and 1440 a
			// span of one day.
			Intervals(comboUpdateInterval, edit.UpdateInterval, 15, 30, 60, 120, 240, 1440);
			Place(indexing, comboUpdateInterval, null, 192, 20, 140, 22);
			Place(indexing, new Label(), "when I have been idle for", 24, 50, 164, 20);
			Intervals(comboIdleInterval, edit.IdleInterval, 0, 1, 5, 15, 30);
			Place(indexing, comboIdleInterval, null, 192, 48, 140, 22);
			checkBoxStemming.Name = "checkBoxStemming";
			Place(indexing, checkBoxStemming, "Find other forms of words (\"run\" finds \"running\")", 8, 78, 400, 22);

			checkBoxTrayIcon.Name = "checkBoxTrayIcon";
			Place(this, checkBoxTrayIcon, "Show the icon in the &tray", 16, 380, 400, 22);
			checkBoxUpdates.Name = "checkBoxUpdates";
			Place(this, checkBoxUpdates, "Check for &updates automatically", 16, 402, 400, 22);
			checkBoxNotify.Name = "checkBoxNotify";
			Place(this, checkBoxNotify, "Show the indexer's &pop-up while it works", 16, 424, 400, 22);
			checkBoxFeedback.Name = "checkBoxFeedback";
			Place(this, checkBoxFeedback, "Offer to send &feedback reports after indexing errors", 16, 446, 400, 22);

			Button ok = new Button();
			ok.Name = "buttonOK";
			ok.Click += new EventHandler(buttonOK_Click);
			Place(this, ok, "OK", 260, 476, 80, 26);
			Button cancel = new Button();
			cancel.Name = "buttonCancel";
			cancel.Click += delegate { Close(); };
			Place(this, cancel, "Cancel", 348, 476, 80, 26);
			AcceptButton = ok;
			CancelButton = cancel;
			ClientSize = new Size(436, 510);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;

			foreach (DocCollection c in edit.Collections)
				ListCollection(c, "");
			checkBoxAutomatic.Checked = edit.AutomaticIndex;
			checkBoxStemming.Checked = edit.UseStemming;
			checkBoxTrayIcon.Checked = edit.ShowSysTrayIcon;
			checkBoxUpdates.Checked = edit.AutoCheckUpdates;
			checkBoxNotify.Checked = edit.ShowIndexerNotify;
			checkBoxFeedback.Checked = edit.ReportFeedback;
		}

		private static GroupBox Group(string text, int x, int y, int width, int height)
		{
			GroupBox group = new GroupBox();
			group.Text = text;
			group.SetBounds(x, y, width, height);
			return group;
		}

		private void Place(Control parent, Control control, string text, int x, int y, int width, int height)
		{
			if (text != null)
				control.Text = text;
			control.SetBounds(x, y, width, height);
			parent.Controls.Add(control);
			// The first control placed in a group box also adds the box to the form; the Contains
			// check keeps later controls from adding it again.
			if (parent is GroupBox && !Controls.Contains(parent))
				Controls.Add(parent);
		}

		/// <summary>The choices of a combo, in minutes, with the current value among them.</summary>
		private static void Intervals(ComboBox combo, TimeSpan value, params int[] minutes)
		{
			combo.DropDownStyle = ComboBoxStyle.DropDownList;
			ArrayList spans = new ArrayList();
			foreach (int m in minutes)
				spans.Add(TimeSpan.FromMinutes(m));
			// A saved value that is not among the choices is still offered and selected. For
			// example, 45 minutes is added, sorted in between 30 and 60, and chosen.
			if (!spans.Contains(value))
				spans.Add(value);
			spans.Sort();
			foreach (TimeSpan span in spans)
			{
				int index = combo.Items.Add(new ComboInterval("", span));
				if (span == value)
					combo.SelectedIndex = index;
			}
		}

		/// <summary>Mail folders go in the checked list, indented under their parents; folders of files in the other.</summary>
		private void ListCollection(DocCollection collection, string indent)
		{
			// A folder of files is listed by its path alone; its subfolders are not shown.
			if (collection is FileSystemCollection)
			{
				listFileFolders.Items.Add(((FileSystemCollection) collection).Path);
				return;
			}
			mailFolders.Add(collection);
			// Each row starts checked or unchecked as the collection's Enabled says. Children get
			// four more spaces of indent per level.
			listMailFolders.Items.Add(indent + collection.Name, collection.Enabled);
			foreach (DocCollection child in collection.ExplicitChildren)
				ListCollection(child, indent + "    ");
		}

		private void buttonAdd_Click(object sender, EventArgs e)
		{
			string path = textFileFolder.Text.Trim();
			// An empty box fails this test as well, so the message is shown and nothing is added.
			if (!Directory.Exists(path))
			{
				MessageBox.Show("There is no folder " + path + ".", Text);
				return;
			}
			// The full path makes a relative or differently written path match one that is already
			// listed, so it is not added twice.
			path = Path.GetFullPath(path);
			if (!listFileFolders.Items.Contains(path))
				listFileFolders.Items.Add(path);
			textFileFolder.Text = "";
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			// The rows' checks are written back into the copy's collection objects. These are the
			// same objects that the next loop carries into the new list, along with their
			// children.
			for (int i = 0; i < mailFolders.Count; i++)
				((DocCollection) mailFolders[i]).Enabled = listMailFolders.GetItemChecked(i);
			ArrayList collections = new ArrayList();
			foreach (DocCollection c in edit.Collections)
				if (!(c is FileSystemCollection))
					collections.Add(c);
			foreach (string path in listFileFolders.Items)
				collections.Add(Existing(path) ?? new FileSystemCollection(path));
			// This is computed before UseStemming is overwritten below, because afterwards the two
			// values would always match.
			bool restem = options.UseStemming != checkBoxStemming.Checked;

			options.Collections = collections;
			options.AutomaticIndex = checkBoxAutomatic.Checked;
			options.UpdateInterval = ((ComboInterval) comboUpdateInterval.SelectedItem).Interval;
			options.IdleInterval = ((ComboInterval) comboIdleInterval.SelectedItem).Interval;
			options.UseStemming = checkBoxStemming.Checked;
			options.ShowSysTrayIcon = checkBoxTrayIcon.Checked;
			options.AutoCheckUpdates = checkBoxUpdates.Checked;
			options.ShowIndexerNotify = checkBoxNotify.Checked;
			options.ReportFeedback = checkBoxFeedback.Checked;
			// Saving raises Changed, so the parts that read these settings see the new values.
			options.Save();
			Close();

			// The dialog is closed before the question is asked. The question names the old way of
			// building the index: it says "without" when stemming was just turned on.
			if (restem && MessageBox.Show("The index was built " + (options.UseStemming ? "without" : "with") +
				" word forms. Rebuild it now, so that searches find what they should?", Text, MessageBoxButtons.YesNo) == DialogResult.Yes)
				Indexer.CurrentIndexer.Start(true);
		}

		/// <summary>A folder of files that was in the options already keeps its settings.</summary>
		private FileSystemCollection Existing(string path)
		{
			// The paths are compared as exact strings.
			foreach (DocCollection c in edit.Collections)
				if (c is FileSystemCollection && ((FileSystemCollection) c).Path == path)
					return (FileSystemCollection) c;
			return null;
		}
	}
}
