// Part of the stand-in for the mail client (host program): its windows. An explorer shows the store's
// folders on the left and the chosen folder's items on the right, its command bars above; an
// inspector shows one item, editable with a Send button while the item is unsent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Core;
using OM = Microsoft.Office.Interop.Outlook;

namespace MailHost
{
	/// <summary>
	/// Builds the host's explorer and inspector windows on Windows Forms and keeps the lists of
	/// open ones. Opening an inspector raises NewInspector, and adding an explorer raises
	/// NewExplorer only when announce is set. Each window leaves its list when its form closes,
	/// just before its own Close event. An explorer refills its tree and list whenever the store
	/// reports a change, through BeginInvoke when called off the form's thread, and holds
	/// ViewSwitch back until its form has first shown.
	/// </summary>
	internal class ExplorerWindow : OM.Explorer, OM.ExplorerEvents_Event
	{
		internal readonly Form Form = new Form { Width = 900, Height = 600 };
		readonly Bars bars;
		readonly TreeView tree = new TreeView { Dock = DockStyle.Left, Width = 220, HideSelection = false };
		readonly ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false };
		Folder folder;
		bool shown, filling;
		OM.ExplorerEvents_CloseEventHandler close;

		internal ExplorerWindow(Folder folder)
		{
			this.folder = folder;
			Panel content = new Panel { Dock = DockStyle.Fill };
			content.Controls.Add(list);
			content.Controls.Add(new Splitter { Dock = DockStyle.Left });
			content.Controls.Add(tree);
			list.Columns.Add("Subject", 320);
			list.Columns.Add("From", 180);
			list.Columns.Add("Received", 140);
			Form.Controls.Add(content);
			bars = new Bars(Form, Path.Combine(folder.store.Root, "commandbars.xml"));
			tree.AfterSelect += (s, e) =>
			{
				if (!filling && ((Folder) e.Node.Tag).rel != this.folder.rel)
					CurrentFolder = (Folder) e.Node.Tag;
			};
			list.DoubleClick += (s, e) =>
			{
				if (list.SelectedItems.Count > 0)
					Host.Safe("Display", () => ((Mail) list.SelectedItems[0].Tag).Display(false));
			};
			Form.Shown += (s, e) =>
			{
				shown = true;
				RaiseViewSwitch();
			};
			Form.FormClosed += (s, e) => Closed();
			folder.store.Changed += Refill;
			Fill();
		}

		public event OM.ExplorerEvents_ViewSwitchEventHandler ViewSwitch;

		event OM.ExplorerEvents_CloseEventHandler OM.ExplorerEvents_Event.Close
		{
			add { close += value; }
			remove { close -= value; }
		}

		public string Caption => Form.Text;
		public CommandBars CommandBars => bars;
		public void Close() => Form.Close();

		public OM.MAPIFolder CurrentFolder
		{
			get => folder;
			set
			{
				folder = (Folder) value;
				Fill();
				RaiseViewSwitch();
			}
		}

		void RaiseViewSwitch()
		{
			if (shown)
				Host.Safe("ViewSwitch", () => ViewSwitch?.Invoke());
		}

		/// <summary>The window leaves Explorers before Close is raised, as the last one does in the real host.</summary>
		void Closed()
		{
			folder.store.Changed -= Refill;
			bars.Save();
			Host.Explorers.Remove(this);
			Host.Safe("Close", () => close?.Invoke());
		}

		void Refill()
		{
			if (Form.IsHandleCreated && Form.InvokeRequired)
				Form.BeginInvoke((Action) Fill);
			else
				Fill();
		}

		void Fill()
		{
			filling = true;
			tree.BeginUpdate();
			tree.Nodes.Clear();
			tree.Nodes.Add(Dialogs.Node(folder.store.Top));
			tree.ExpandAll();
			tree.SelectedNode = Dialogs.Find(tree.Nodes, folder.rel);
			tree.EndUpdate();
			filling = false;
			list.BeginUpdate();
			list.Items.Clear();
			foreach (Mail m in folder.Mails())
				list.Items.Add(new ListViewItem(new[] { m.Subject, m.SenderName, m.ReceivedTime == Mail.None ? "" : m.ReceivedTime.ToString("g") }) { Tag = m });
			list.EndUpdate();
			Form.Text = folder.Name + " - Mail Host";
		}
	}

	internal class InspectorWindow : OM.Inspector, OM.InspectorEvents_Event
	{
		internal readonly Form Form = new Form { Width = 700, Height = 500 };
		readonly Mail mail;
		readonly Bars bars;

		internal InspectorWindow(Mail mail)
		{
			this.mail = mail;
			bool edit = mail.Unsent;
			Panel content = new Panel { Dock = DockStyle.Fill };
			TextBox body = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical, ReadOnly = !edit, Text = mail.Body };
			content.Controls.Add(body);
			// Rows docked at the top stack upwards: the last one added is the top one.
			Row(content, "Attachments:", string.Join("; ", mail.Attachments.Cast<Att>().Select(a => a.DisplayName + " (" + a.Size + " bytes)")), false);
			TextBox subject = Row(content, "Subject:", mail.Subject, edit);
			Row(content, "Sent:", mail.SentOn == Mail.None ? "" : mail.SentOn.ToString("f"), false);
			TextBox cc = Row(content, "Cc:", mail.CC, edit);
			TextBox to = Row(content, "To:", mail.To, edit);
			Row(content, "From:", mail.SenderName + " <" + mail.SenderEmailAddress + ">", false);
			if (edit)
			{
				Button send = new Button { Text = "Send", Dock = DockStyle.Top };
				send.Click += (s, e) => Host.Safe("Send", () =>
				{
					mail.To = to.Text;
					mail.CC = cc.Text;
					mail.Subject = subject.Text;
					mail.Body = body.Text;
					mail.Send();
				});
				content.Controls.Add(send);
			}
			Form.Controls.Add(content);
			Form.Text = (mail.Subject == "" ? "Untitled" : mail.Subject) + " - Message";
			bars = new Bars(Form, null);
			Form.Shown += (s, e) => body.Select(0, 0);
			Form.FormClosed += (s, e) =>
			{
				Host.Inspectors.Remove(this);
				Host.Safe("Close", () => Close?.Invoke());
			};
		}

		public event OM.InspectorEvents_CloseEventHandler Close;
		public string Caption => Form.Text;
		public CommandBars CommandBars => bars;
		public object CurrentItem => mail;

		static TextBox Row(Control parent, string label, string text, bool edit)
		{
			Panel row = new Panel { Dock = DockStyle.Top, Height = 24 };
			TextBox box = new TextBox { Dock = DockStyle.Fill, Text = text, ReadOnly = !edit };
			row.Controls.Add(box);
			row.Controls.Add(new Label { Text = label, Dock = DockStyle.Left, Width = 90, TextAlign = ContentAlignment.MiddleLeft });
			parent.Controls.Add(row);
			return box;
		}
	}

	internal class ExplorerList : OM.Explorers
	{
		readonly List<ExplorerWindow> list = new List<ExplorerWindow>();

		public event OM.ExplorersEvents_NewExplorerEventHandler NewExplorer;
		public int Count => list.Count;
		public OM.Explorer this[object Index] => list[Convert.ToInt32(Index) - 1];
		public IEnumerator GetEnumerator() => list.ToArray().GetEnumerator();
		/// <summary>
		/// The first explorer opened, whichever window has focus, unlike the real host, whose
		/// ActiveExplorer gives the topmost explorer window.
		/// </summary>
		internal ExplorerWindow Active => list.FirstOrDefault();
		internal void Remove(ExplorerWindow e) => list.Remove(e);

		/// <summary>A new explorer on folder, not yet shown; announce raises NewExplorer.</summary>
		internal ExplorerWindow Add(Folder folder, bool announce)
		{
			ExplorerWindow e = new ExplorerWindow(folder);
			list.Add(e);
			if (announce)
				Host.Safe("NewExplorer", () => NewExplorer?.Invoke(e));
			return e;
		}
	}

	internal class InspectorList : OM.Inspectors
	{
		internal readonly List<InspectorWindow> list = new List<InspectorWindow>();

		public event OM.InspectorsEvents_NewInspectorEventHandler NewInspector;
		public int Count => list.Count;
		public OM.Inspector this[object Index] => list[Convert.ToInt32(Index) - 1];
		public IEnumerator GetEnumerator() => list.ToArray().GetEnumerator();
		/// <summary>
		/// The most recently opened inspector, whichever window has focus, unlike the real host,
		/// whose ActiveInspector gives the topmost inspector window.
		/// </summary>
		internal InspectorWindow Active => list.LastOrDefault();
		internal void Remove(InspectorWindow i) => list.Remove(i);

		/// <summary>Opens an item's window, raising NewInspector before it shows.</summary>
		internal void Open(Mail mail, bool modal)
		{
			InspectorWindow i = new InspectorWindow(mail);
			list.Add(i);
			Host.Safe("NewInspector", () => NewInspector?.Invoke(i));
			if (modal)
				i.Form.ShowDialog();
			else
				i.Form.Show();
		}
	}

	internal static class Dialogs
	{
		internal static TreeNode Node(Folder f)
		{
			TreeNode node = new TreeNode(f.Name) { Tag = f };
			foreach (Folder sub in f.Subfolders())
				node.Nodes.Add(Node(sub));
			return node;
		}

		internal static TreeNode Find(TreeNodeCollection nodes, string rel)
		{
			foreach (TreeNode node in nodes)
			{
				TreeNode found = ((Folder) node.Tag).rel == rel ? node : Find(node.Nodes, rel);
				if (found != null)
					return found;
			}
			return null;
		}

		internal static Folder PickFolder(Store store)
		{
			TreeView tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
			tree.Nodes.Add(Node(store.Top));
			tree.ExpandAll();
			tree.SelectedNode = Find(tree.Nodes, "Inbox");
			return Ask("Select Folder", tree, 360) && tree.SelectedNode != null ? (Folder) tree.SelectedNode.Tag : null;
		}

		internal static void Categories(Mail mail)
		{
			TextBox box = new TextBox { Dock = DockStyle.Top, Text = mail.Categories };
			if (Ask("Categories", box, 110))
				mail.Categories = box.Text;
		}

		static bool Ask(string title, Control content, int height)
		{
			using (Form form = new Form { Text = title, Width = 320, Height = height, StartPosition = FormStartPosition.CenterParent })
			{
				FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
				Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
				Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
				buttons.Controls.Add(cancel);
				buttons.Controls.Add(ok);
				form.Controls.Add(content);
				form.Controls.Add(buttons);
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				return form.ShowDialog() == DialogResult.OK;
			}
		}
	}
}
