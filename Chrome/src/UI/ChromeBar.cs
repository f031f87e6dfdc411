using System;
using System.Diagnostics;
using System.Windows.Forms;
using Chrome.Configuration;
using Rennonor.Diagnostics;
using Rennonor.Forms;

namespace Chrome.UI
{
	/// <summary>
	/// The add-in's toolbar in an explorer: the search box, a Search button, and a menu with the
	/// tray menu's commands. The actions are static, for the tray menu to share.
	/// </summary>
	public class ChromeBar : JalveTix.AddIns.CommandBar
	{
		private readonly ChromeCombo search = new ChromeCombo("Search");

		public ChromeBar()
		{
			Name = AddIn.Me.Info.Name;
			search.Width = 220;
			search.TooltipText = "Type words to search for and press Enter";
			search.Changed += delegate { SearchAction(search.Text); };
			Controls.Add(search);
			Controls.Add(Button("&Search", delegate { SearchAction(search.Text); }));

			ChromePopup menu = new ChromePopup(AddIn.Me.Info.Name);
			menu.CommandBar.Controls.Add(Button("&Search...", delegate { AddIn.Me.SearchForm.Wakeup(); }));
			menu.CommandBar.Controls.Add(Button("Show &Indexer Status", delegate { IndexerForm.CurrentForm.ShowFront(); }));
			menu.CommandBar.Controls.Add(Button(string.Format("{0} &Options", AddIn.Me.Info.Name), delegate { OptionsAction(); }));
			menu.CommandBar.Controls.Add(Button("Check for &Updates", delegate { CheckForUpdatesAction(); }));
			menu.CommandBar.Controls.Add(Button("Report a &Bug", delegate { ReportABugAction(); }));
			menu.CommandBar.Controls.Add(Button("Make a Su&ggestion", delegate { MakeASuggestionAction(); }));
			menu.CommandBar.Controls.Add(Button(string.Format("{0} &Help", AddIn.Me.Info.Name), delegate { HelpEx.ShowHelp(null, AddIn.Me.Info.HelpFile); }));
			menu.CommandBar.Controls.Add(Button(string.Format("&About {0}", AddIn.Me.Info.Name), delegate { using (AboutForm about = new AboutForm()) about.ShowDialog(); }));
			Controls.Add(menu);
		}

		private static ChromeButton Button(string caption, EventHandler click)
		{
			ChromeButton button = new ChromeButton(caption);
			button.Clicked += click;
			return button;
		}

		/// <summary>Searches for the words in the results window; no words just show it.</summary>
		public static void SearchAction(string query)
		{
			if (query == null || query.Trim().Length == 0)
				AddIn.Me.SearchForm.Wakeup();
			else
				AddIn.Me.SearchForm.Wakeup(query);
		}

		public static void OptionsAction()
		{
			OptionsForm.ShowOnce();
		}

		public static void CheckForUpdatesAction()
		{
			if (!AddIn.Me.SysTray.CheckForUpdates())
				MessageBox.Show("No newer version of " + AddIn.Me.Info.Name + " was found.", AddIn.Me.Info.Name);
		}

		public static void ReportABugAction()
		{
			SendReport("Bug Report", "Please describe the problem: what you did, what you expected, and what happened instead.");
		}

		public static void MakeASuggestionAction()
		{
			SendReport("Suggestion", "Please describe your suggestion.");
		}

		/// <summary>A report with the title and the user's text, through the report transmitter.</summary>
		private static void SendReport(string title, string prompt)
		{
			BugReport report = new BugReport(string.Format("{0} {1}: {2}", AddIn.Me.Info.Name, AddIn.Me.Info.Version, title));
			report.Body = prompt;
			report.Send();
		}
	}
}
