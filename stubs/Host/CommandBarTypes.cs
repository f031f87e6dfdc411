// Part of the stand-in for the mail client (host program): the shared command bar and add-in types of
// its object model, with the members the add-in's code calls. Bars.cs implements them over tool strips.
using System;
using System.Collections;
using System.Runtime.InteropServices;
using stdole;

namespace Microsoft.Office.Core
{
	public enum MsoControlType
	{
		msoControlCustom = 0,
		msoControlButton = 1,
		msoControlEdit = 2,
		msoControlDropdown = 3,
		msoControlComboBox = 4,
		msoControlButtonDropdown = 5,
		msoControlSplitDropdown = 6,
		msoControlOCXDropdown = 7,
		msoControlGenericDropdown = 8,
		msoControlGraphicDropdown = 9,
		msoControlPopup = 10
	}

	public enum MsoButtonStyle
	{
		msoButtonAutomatic = 0,
		msoButtonIcon = 1,
		msoButtonCaption = 2,
		msoButtonIconAndCaption = 3,
		msoButtonIconAndWrapCaption = 7,
		msoButtonIconAndCaptionBelow = 11,
		msoButtonWrapCaption = 14,
		msoButtonIconAndWrapCaptionBelow = 15
	}

	public enum MsoBarPosition
	{
		msoBarLeft = 0,
		msoBarTop = 1,
		msoBarRight = 2,
		msoBarBottom = 3,
		msoBarFloating = 4,
		msoBarPopup = 5,
		msoBarMenuBar = 6
	}

	/// <summary>
	/// The bars of one window, 1-based; the indexer also takes a bar's name.
	/// </summary>
	public interface CommandBars : IEnumerable
	{
		int Count { get; }
		CommandBar this[object Index] { get; }
		CommandBar Add([Optional] object Name, [Optional] object Position, [Optional] object MenuBar, [Optional] object Temporary);
	}

	public interface CommandBar
	{
		string Name { get; }
		bool Visible { get; set; }
		CommandBarControls Controls { get; }
		void Delete();
	}

	/// <summary>
	/// The controls of one bar, 1-based; the indexer also takes a control's caption.
	/// </summary>
	public interface CommandBarControls : IEnumerable
	{
		int Count { get; }
		CommandBarControl this[object Index] { get; }
		CommandBarControl Add([Optional] object Type, [Optional] object Id, [Optional] object Parameter, [Optional] object Before, [Optional] object Temporary);
	}

	public interface CommandBarControl
	{
		bool BeginGroup { get; set; }
		string Caption { get; set; }
		string DescriptionText { get; set; }
		bool Enabled { get; set; }
		string Tag { get; set; }
		string TooltipText { get; set; }
		MsoControlType Type { get; }
		bool Visible { get; set; }
		int Width { get; set; }
		void Delete([Optional] object Temporary);
	}

	public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

	public interface _CommandBarButtonEvents_Event
	{
		event _CommandBarButtonEvents_ClickEventHandler Click;
	}

	public interface CommandBarButton : CommandBarControl, _CommandBarButtonEvents_Event
	{
		MsoButtonStyle Style { get; set; }
		int FaceId { get; set; }
		IPictureDisp Picture { get; set; }
		IPictureDisp Mask { get; set; }
		void CopyFace();
		void PasteFace();
	}

	public delegate void _CommandBarComboBoxEvents_ChangeEventHandler(CommandBarComboBox Ctrl);

	public interface _CommandBarComboBoxEvents_Event
	{
		event _CommandBarComboBoxEvents_ChangeEventHandler Change;
	}

	public interface CommandBarComboBox : CommandBarControl, _CommandBarComboBoxEvents_Event
	{
		string Text { get; set; }
		void AddItem(string Text, [Optional] object Index);
		void RemoveItem(int Index);
		void Clear();
	}

	public interface CommandBarPopup : CommandBarControl
	{
		CommandBar CommandBar { get; }
	}

	/// <summary>
	/// The add-ins the host has loaded.
	/// </summary>
	public interface COMAddIns : IEnumerable
	{
		int Count { get; }
	}

	public interface COMAddIn
	{
		string Description { get; }
		string ProgId { get; }
		bool Connect { get; }
	}
}
