// Part of the stand-in for the mail client (host program): command bars as tool strips at the top of a
// window. A button raises Click, a combo raises Change when Enter is pressed in it or an entry is
// picked, a popup drops down its bar's controls. Bars added with Temporary false, and their controls
// added with Temporary false, are kept in the store's commandbars.xml and come back on the next start.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Core;
using stdole;

namespace MailHost
{
	/// <summary>The command bars of one window. The window's other content is its control at index 0.</summary>
	internal class Bars : CommandBars
	{
		readonly Form form;
		readonly string file;
		readonly List<Bar> list = new List<Bar>();

		/// <summary>file is where kept bars are read from and written to; null keeps none.</summary>
		internal Bars(Form form, string file)
		{
			this.form = form;
			this.file = file;
			if (file != null && File.Exists(file))
				foreach (XElement e in XDocument.Load(file).Root.Elements("bar"))
				{
					Bar bar = AddBar((string) e.Attribute("name"), false);
					bar.Visible = (bool?) e.Attribute("visible") ?? true;
					bar.controls.Load(e);
				}
		}

		public int Count => list.Count;
		public IEnumerator GetEnumerator() => list.ToArray().GetEnumerator();

		public CommandBar this[object Index]
		{
			get
			{
				if (!(Index is string))
					return list[Convert.ToInt32(Index) - 1];
				return list.FirstOrDefault(b => string.Equals(b.Name, (string) Index, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("no command bar named " + Index);
			}
		}

		public CommandBar Add([Optional] object Name, [Optional] object Position, [Optional] object MenuBar, [Optional] object Temporary)
		{
			string name = Name as string ?? "Custom " + (list.Count + 1);
			if (list.Any(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase)))
				throw new ArgumentException("a command bar named " + name + " exists");
			Bar bar = AddBar(name, Host.Flag(Temporary));
			// As in the real host, a new bar is hidden until its Visible is set.
			bar.Visible = false;
			if (!bar.temporary)
				Save();
			return bar;
		}

		Bar AddBar(string name, bool temporary)
		{
			ToolStrip strip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
			form.Controls.Add(strip);
			// Docked controls lay out from the last one down: index 1 puts the new bar under the others.
			form.Controls.SetChildIndex(strip, 1);
			Bar bar = new Bar(this, name, strip, strip.Items, temporary);
			list.Add(bar);
			return bar;
		}

		internal void Remove(Bar bar)
		{
			list.Remove(bar);
			form.Controls.Remove(bar.strip);
			if (!bar.temporary)
				Save();
		}

		/// <summary>Writes the kept bars; the windows call it also when they close, for changed captions.</summary>
		internal void Save()
		{
			if (file != null)
				new XDocument(new XElement("commandbars", list.Where(b => !b.temporary).Select(b => b.ToXml()))).Save(file);
		}
	}

	internal class Bar : CommandBar
	{
		readonly Bars bars;
		internal readonly ToolStrip strip;
		internal readonly bool temporary;
		internal readonly BarControls controls;
		bool visible = true;

		/// <summary>A window's bar (strip is its tool strip), or a popup's (bars and strip null).</summary>
		internal Bar(Bars bars, string name, ToolStrip strip, ToolStripItemCollection items, bool temporary, Bars root = null)
		{
			this.bars = bars;
			this.strip = strip;
			this.temporary = temporary;
			Name = name;
			controls = new BarControls(items, bars ?? root);
		}

		public string Name { get; }
		public CommandBarControls Controls => controls;

		public bool Visible
		{
			get => visible;
			set
			{
				visible = value;
				if (strip != null)
					strip.Visible = value;
			}
		}

		public void Delete() => bars?.Remove(this);

		internal XElement ToXml() => new XElement("bar", new XAttribute("name", Name), new XAttribute("visible", visible), controls.ToXml());
	}

	internal class BarControls : CommandBarControls
	{
		readonly ToolStripItemCollection items;
		internal readonly Bars root;
		readonly List<BarControl> list = new List<BarControl>();

		internal BarControls(ToolStripItemCollection items, Bars root)
		{
			this.items = items;
			this.root = root;
		}

		public int Count => list.Count;
		public IEnumerator GetEnumerator() => list.ToArray().GetEnumerator();

		public CommandBarControl this[object Index] => Index is string ? list.FirstOrDefault(c => c.Caption == (string) Index) ?? throw new ArgumentException("no control " + Index) : list[Convert.ToInt32(Index) - 1];

		/// <summary>Before is a 1-based position (default: the end).</summary>
		public CommandBarControl Add([Optional] object Type, [Optional] object Id, [Optional] object Parameter, [Optional] object Before, [Optional] object Temporary)
		{
			MsoControlType type = Type is MsoControlType || Type is int ? (MsoControlType) Convert.ToInt32(Type) : MsoControlType.msoControlButton;
			int at = Before is int ? Math.Max(0, Math.Min(list.Count, (int) Before - 1)) : list.Count;
			BarControl c = Create(type, Host.Flag(Temporary), at);
			if (!c.temporary)
				root?.Save();
			return c;
		}

		BarControl Create(MsoControlType type, bool temporary, int at)
		{
			BarControl c;
			if (type == MsoControlType.msoControlComboBox || type == MsoControlType.msoControlEdit || type == MsoControlType.msoControlDropdown)
				c = new BarCombo(this, type, temporary);
			else if (type == MsoControlType.msoControlPopup)
				c = new BarPopup(this, type, temporary);
			else
				c = new BarButton(this, type, temporary);
			list.Insert(at, c);
			items.Insert(at, c.item);
			return c;
		}

		internal void Remove(BarControl c)
		{
			list.Remove(c);
			items.Remove(c.item);
			if (!c.temporary)
				root?.Save();
		}

		internal IEnumerable<XElement> ToXml() => list.Where(c => !c.temporary).Select(c => c.ToXml());

		/// <summary>Makes the kept controls listed under e, inert until an add-in hooks their events again.</summary>
		internal void Load(XElement e)
		{
			foreach (XElement x in e.Elements("control"))
			{
				BarControl c = Create((MsoControlType) (int) x.Attribute("type"), false, list.Count);
				c.Caption = (string) x.Attribute("caption");
				c.Tag = (string) x.Attribute("tag");
				c.Visible = (bool?) x.Attribute("visible") ?? true;
				(c as BarPopup)?.bar.controls.Load(x);
			}
		}
	}

	internal abstract class BarControl : CommandBarControl
	{
		readonly BarControls owner;
		internal readonly ToolStripItem item;
		internal readonly bool temporary;
		string caption = "", tooltip = "";

		protected BarControl(BarControls owner, ToolStripItem item, MsoControlType type, bool temporary)
		{
			this.owner = owner;
			this.item = item;
			this.temporary = temporary;
			Type = type;
			item.AutoToolTip = false;
		}

		public MsoControlType Type { get; }
		public bool BeginGroup { get; set; }
		public string DescriptionText { get; set; } = "";
		public string Tag { get; set; } = "";
		public bool Enabled { get => item.Enabled; set => item.Enabled = value; }
		public bool Visible { get => item.Available; set => item.Available = value; }
		public int Width { get => item.Width; set => item.Width = value; }
		public void Delete([Optional] object Temporary) => owner.Remove(this);

		public string Caption
		{
			get => caption;
			set
			{
				caption = value ?? "";
				ShowCaption();
			}
		}

		public string TooltipText
		{
			get => tooltip;
			set => item.ToolTipText = tooltip = value ?? "";
		}

		protected virtual void ShowCaption() => item.Text = caption.Replace("&", "");

		internal virtual XElement ToXml() => new XElement("control", new XAttribute("type", (int) Type), new XAttribute("caption", caption),
			new XAttribute("tag", Tag ?? ""), new XAttribute("visible", Visible));
	}

	internal class BarButton : BarControl, CommandBarButton
	{
		MsoButtonStyle style = MsoButtonStyle.msoButtonAutomatic;

		internal BarButton(BarControls owner, MsoControlType type, bool temporary) : base(owner, new ToolStripButton(), type, temporary)
		{
			item.Click += (s, e) =>
			{
				bool cancel = false;
				Host.Safe("Click", () => Click?.Invoke(this, ref cancel));
			};
		}

		public event _CommandBarButtonEvents_ClickEventHandler Click;

		/// <summary>Kept, not drawn: the pictures come as COM pictures, which the runtime here cannot read.</summary>
		public IPictureDisp Picture { get; set; }
		public IPictureDisp Mask { get; set; }
		public int FaceId { get; set; }

		public MsoButtonStyle Style
		{
			get => style;
			set
			{
				style = value;
				item.DisplayStyle = item.Image == null ? ToolStripItemDisplayStyle.Text
					: value == MsoButtonStyle.msoButtonIcon ? ToolStripItemDisplayStyle.Image
					: value == MsoButtonStyle.msoButtonCaption || value == MsoButtonStyle.msoButtonWrapCaption ? ToolStripItemDisplayStyle.Text
					: ToolStripItemDisplayStyle.ImageAndText;
			}
		}

		public void CopyFace()
		{
			Clipboard.SetImage(item.Image ?? new Bitmap(16, 16));
		}

		public void PasteFace()
		{
			item.Image = Clipboard.GetImage();
			Style = style;
		}
	}

	internal class BarCombo : BarControl, CommandBarComboBox
	{
		ToolStripComboBox Box => (ToolStripComboBox) item;

		internal BarCombo(BarControls owner, MsoControlType type, bool temporary) : base(owner, new ToolStripComboBox(), type, temporary)
		{
			Box.KeyDown += (s, e) =>
			{
				if (e.KeyCode == Keys.Enter)
				{
					e.Handled = e.SuppressKeyPress = true;
					RaiseChange();
				}
			};
			Box.ComboBox.SelectionChangeCommitted += (s, e) => RaiseChange();
		}

		public event _CommandBarComboBoxEvents_ChangeEventHandler Change;

		public string Text { get => Box.Text; set => Box.Text = value; }
		public void RemoveItem(int Index) => Box.Items.RemoveAt(Index - 1);
		public void Clear() => Box.Items.Clear();

		/// <summary>Index is 1-based (default: the end).</summary>
		public void AddItem(string Text, [Optional] object Index)
		{
			if (Index is int && (int) Index >= 1 && (int) Index <= Box.Items.Count + 1)
				Box.Items.Insert((int) Index - 1, Text);
			else
				Box.Items.Add(Text);
		}

		/// <summary>A combo shows its text, not its caption.</summary>
		protected override void ShowCaption()
		{
		}

		void RaiseChange() => Host.Safe("Change", () => Change?.Invoke(this));
	}

	internal class BarPopup : BarControl, CommandBarPopup
	{
		internal readonly Bar bar;

		internal BarPopup(BarControls owner, MsoControlType type, bool temporary) : base(owner, new ToolStripDropDownButton(), type, temporary)
		{
			bar = new Bar(null, "Popup", null, ((ToolStripDropDownButton) item).DropDownItems, temporary, owner.root);
		}

		public CommandBar CommandBar => bar;

		internal override XElement ToXml()
		{
			XElement x = base.ToXml();
			x.Add(bar.controls.ToXml());
			return x;
		}
	}
}
