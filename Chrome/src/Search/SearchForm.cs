using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Chrome.Indexing;
using Chrome.UI;
using JalveTix.Objects;
using Lucene.Net.Documents;
using Lucene.Net.QueryParsers;
using Lucene.Net.Search;
using Rennonor.Diagnostics;
using Rennonor.Forms;
using Rennonor.Win32;

namespace Chrome.Search
{
	/// <summary>
	/// The results window: a query box, the documents ChromeIndex finds (mails and files), and a
	/// status line. Opening a result shows the mail in the mail client, or opens the file. Each
	/// search first asks RegistrationInfo whether the evaluation is over.
	/// </summary>
	public class SearchForm : ChromeForm
	{
		private readonly MruComboBox query = new MruComboBox();
		private readonly Button buttonSearch = new Button();
		private readonly ResultBlogListView results = new ResultBlogListView();
		private readonly Label status = new Label();
		private bool newSession = true;

		public SearchForm()
		{
			Text = "{0} Search";
			Panel top = new Panel();
			top.Dock = DockStyle.Top;
			top.Size = new Size(584, 32);
			query.SetBounds(8, 5, 480, 21);
			query.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			query.KeyDown += new KeyEventHandler(query_KeyDown);
			buttonSearch.SetBounds(496, 4, 80, 24);
			buttonSearch.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			buttonSearch.Text = "&Search";
			buttonSearch.Click += delegate { Search(query.Text); };
			top.Controls.AddRange(new Control[] { query, buttonSearch });

			results.Dock = DockStyle.Fill;
			results.View = View.Details;
			results.FullRowSelect = true;
			results.MultiSelect = false;
			results.Columns.Add(new ColumnHeaderEx("From", 140, HorizontalAlignment.Left, SortOrder.Ascending, new TextComparer()));
			results.Columns.Add(new ColumnHeaderEx("Folder", 120, HorizontalAlignment.Left, SortOrder.Ascending, new TextComparer()));
			results.ItemActivate += new EventHandler(results_ItemActivate);

			status.Dock = DockStyle.Bottom;
			status.Height = 20;
			status.TextAlign = ContentAlignment.MiddleLeft;

			Controls.Add(results);
			Controls.Add(top);
			Controls.Add(status);
			AcceptButton = buttonSearch;
			ClientSize = new Size(584, 400);
			StartPosition = FormStartPosition.CenterScreen;
		}

		/// <summary>The status line: the count of results, or why there are none.</summary>
		public string Status
		{
			get { return status.Text; }
		}

		public ListView Results
		{
			get { return results; }
		}

		/// <summary>Brings the window up, ready for a query.</summary>
		public void Wakeup()
		{
			if (!Visible)
				newSession = true;
			Show();
			if (WindowState == FormWindowState.Minimized)
				WindowState = FormWindowState.Normal;
			Activate();
			query.Focus();
		}

		/// <summary>Brings the window up and searches for query.</summary>
		public void Wakeup(string query)
		{
			Wakeup();
			this.query.Text = query;
			Search(query);
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// Closed by the user, the window only hides: it comes back with Wakeup.
			if (AddIn.Me != null && AddIn.Me.SearchForm == this)
			{
				e.Cancel = true;
				Hide();
			}
			base.OnClosing(e);
		}

		/// <summary>Runs the query and lists what it finds; a query that can't be parsed says why.</summary>
		public void Search(string text)
		{
			results.Items.Clear();
			if (text == null || text.Trim().Length == 0)
			{
				status.Text = "Type the words to search for.";
				return;
			}
			if (AddIn.Me.Registration.CheckEvaluationOver())
			{
				status.Text = "The evaluation is over: please register to search.";
				return;
			}
			SearchStats.CountSearch(newSession);
			newSession = false;

			ChromeIndex index = new ChromeIndex(AddIn.Me.Options);
			if (!index.IndexExists || index.NumDocs == 0)
			{
				status.Text = "Nothing is indexed yet: indexing has not finished.";
				return;
			}
			Query q;
			try
			{
				q = index.Parse(text);
			}
			catch (ParseException e)
			{
				status.Text = "The query could not be understood: " + e.Message;
				return;
			}
			if (q == null)
			{
				status.Text = "The query has no words to search for.";
				return;
			}
			try
			{
				Hits hits = index.Search(q);
				results.BeginUpdate();
				for (int i = 0; i < hits.Length(); i++)
					results.Items.Add(Row(hits.Doc(i)));
				results.EndUpdate();
				status.Text = hits.Length() == 1 ? "1 result" : hits.Length() + " results";
			}
			finally
			{
				index.CloseSearch();
			}
			query.Items.Remove(text);
			query.Items.Insert(0, text);
		}

		private ListViewItem Row(Document doc)
		{
			string date = doc.Get("date");
			ListViewItem row = new ListViewItem(new string[] {
				"",
				doc.Get("subject") ?? "",
				date == null ? "" : DateField.StringToDate(date).ToLocalTime().ToString("g"),
				doc.Get("from") ?? "",
				doc.Get("type") == "file" ? doc.Get("path") ?? "" : doc.Get("folder") ?? "" });
			row.ImageIndex = Image(doc);
			row.Tag = doc;
			return row;
		}

		/// <summary>The mail icon for mails; the shell's icon of the kind of file for files.</summary>
		private int Image(Document doc)
		{
			string key = doc.Get("type") == "file" ? "." + doc.Get("filetype") : "mail";
			int index = results.ImageListManager.IndexOf(key);
			if (index >= 0)
				return index;
			try
			{
				return results.ImageListManager.Add(key, key == "mail" ? AddIn.Me.Info.Icon : ShellIcon.GetFileIcon(doc.Get("docid"), ShellIcon.IconSize.Small, false));
			}
			catch (Exception e)
			{
				Log.Debug("No icon for {0}: {1}", key, e.Message);
				return -1;
			}
		}

		private void query_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				e.Handled = e.SuppressKeyPress = true;
				Search(query.Text);
			}
		}

		private void results_ItemActivate(object sender, EventArgs e)
		{
			if (results.SelectedItems.Count > 0)
				Open((Document) results.SelectedItems[0].Tag);
		}

		/// <summary>Shows a mail in the mail client, or opens a file as the desktop opens it.</summary>
		public void Open(Document doc)
		{
			try
			{
				if (doc.Get("type") == "file")
					Process.Start(doc.Get("docid"));
				else
				{
					using (Item item = AddIn.Me.NameSpace.GetItemFromID(doc.Get("entryid"), doc.Get("storeid")))
						item.Display(false);
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "Could not open a result");
				status.Text = "The result could not be opened: " + e.Message;
			}
		}
	}
}
