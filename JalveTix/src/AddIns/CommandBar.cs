/*
 * Describes Office command bars and their controls as managed objects first, then binds them to
 * native COM objects later. A CommandBar is attached in one of two ways: it finds or creates a bar
 * by name in a CommandBars collection, or it adopts a bar it is given. Attaching then creates each
 * wrapper in its Controls list on that bar, and a popup attaches its own child CommandBar to the
 * native popup's sub-bar the same way. Until a control is attached, its properties live in private
 * fields; CreateControl and each subclass's OnCreated copy them across, after which reads go to
 * the native object and writes go to both. Dispose releases the COM references, and bars dispose
 * their controls first. Explorer and Inspector turn Outlook window events into managed events, and
 * RemoveBar deletes bars matching a name, ignoring case, from the open explorer windows.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using Rennonor;
using Rennonor.Diagnostics;

using stdole;        // IPictureDisp

using JalveTix.Objects;

namespace JalveTix.AddIns
{

   #region CommandBar classes
   /// <summary>
   /// Managed description of one bar. The public fields set before Attach give the name, position
   /// and flags used if the bar must be created, and Controls lists the wrappers to create on it.
   /// msoBar stays null until attached, and a second attach throws.
   /// </summary>
   public class CommandBar : IDisposable
   {
      //----------------
      // Public methods
      //----------------

      public CommandBar()
      {
         // Defaults are a permanent, visible bar at the top with an empty control list; callers
         // change these fields before calling Attach.
         Name = "_ExplorerBar";
         Position = Microsoft.Office.Core.MsoBarPosition.msoBarTop;
         Temporary = false;
         Visible = true;
         Controls = new CommandBarControlCollection();
      }
      //-------------------------

      public void Attach(object cbarsObject)
      {
		  // The argument is cast to CommandBars, so a value of any other type ends in an
		  // InvalidCastException, which is not caught here. A bar found by name is reused with the
		  // controls it already holds, and the new ones are added after them; only a freshly
		  // created bar goes through InitializeBar. A MissingMethodException from any step is
		  // logged and swallowed, leaving msoBar as far as it got.
		  try
		  {
			  var cbars = (Microsoft.Office.Core.CommandBars)cbarsObject;
			  if (msoBar != null)
				  throw new CommandBarException("already attached");
			  if (false == FindBar(cbars))
			  {
				  CreateBar(cbars);
				  InitializeBar();
			  }
			  AttachControls();
		  }
		  catch (System.MissingMethodException mme)
		  {
			  Log.Debug("Attach: Command bars are not accessible!");
		  }
      }
      //-------------------------
      public void Attach(Microsoft.Office.Core.CommandBar commandbar)
      {
         if (msoBar != null)
            throw new CommandBarException("already attached");
         // Adopts a bar the caller already holds, such as a popup's sub-bar. Unlike the other
         // overload, it always deletes the bar's existing controls before adding this object's
         // Controls.
         msoBar = commandbar;
         InitializeBar();
         AttachControls();
      }
      //-------------------------

      public override string ToString()
      {
         StringBuilder sb = new StringBuilder();

         // When bound, the native controls are listed first with caption, type and tag; the
         // managed Controls then follow, one per line, through their own ToString.
         sb.AppendFormat("{0} type={1} temp={2}", Name, GetType().Name, Temporary);
         if (msoBar == null)
            sb.Append(" (unbound)");
         else
         {
            sb.AppendFormat("controls={0}", msoBar.Controls.Count);
            foreach ( Microsoft.Office.Core.CommandBarControl control in msoBar.Controls )
               sb.AppendFormat("\n caption={0} type={1} tag={2}",
                  control.Caption,
                  control.Type,
                  control.Tag
               );
         }

         sb.AppendFormat("\nControls: count={0}", Controls.Count);
         foreach ( CommandBarControl control in Controls )
         {
			  sb.Append(Environment.NewLine);
			  sb.Append(control.ToString());
         }
         return sb.ToString();
      }
      //-------------------
      // Public Attributes
      //-------------------

      public string                        Name;
      public Microsoft.Office.Core.MsoBarPosition Position;
      public bool                          Temporary;
      public bool                          Visible;
      public CommandBarControlCollection   Controls;

      //-------------------
      // Protected methods
      //-------------------

      protected bool FindBar(Microsoft.Office.Core.CommandBars cbars)
      {
         // Binds msoBar to the first bar whose Name equals this Name exactly, case included. An
         // exception while enumerating is logged and turns into false, so Attach then tries to
         // create the bar instead.
         try
         {
            foreach ( Microsoft.Office.Core.CommandBar bar in cbars )
            {
               if (bar.Name == Name)
               {
                  msoBar = bar;
                  return true;
               }
            }
         }
         catch (Exception e)
         {
            Log.Debug("FindBar could not find commandbar: {0}", e.Message);
         }

         return false;
      }
      //-------------------------

      protected void CreateBar(Microsoft.Office.Core.CommandBars cbars)
      {
         try
         {
            // Type.Missing leaves the MenuBar argument at its default. Any failure, including the
            // null check's own exception, comes out as one CommandBarException naming the bar,
            // with the cause as inner exception. Visible is applied only after a successful Add.
            msoBar = cbars.Add(Name, Position, Missing , Temporary);
            if (msoBar == null)
               throw new CommandBarException("CommandBars.Add return null");
         }
         catch (Exception e)
         {
            throw new CommandBarException("can't create commandbar named "+Name, e);
         }
         msoBar.Visible = Visible;
      }
      //-------------------------

      protected void InitializeBar()
      {
         // Passing false deletes each control permanently rather than for the session only. The
         // last goes first, so the live collection's positions stay put while it shrinks.
         for ( int i = msoBar.Controls.Count; i >= 1; i-- )
            msoBar.Controls[i].Delete(false);
      }
      //-------------------------

      protected void AttachControls()
      {
         // Creates each wrapper's native control in list order, so list order is the order on the
         // bar. A wrapper that is already attached throws and stops the loop, leaving the later
         // ones unattached.
         foreach ( CommandBarControl control in Controls )
            control.Attach(msoBar.Controls);
      }
      //-------------------------

      protected Microsoft.Office.Core.CommandBar msoBar = null;

      /// <summary>
      /// Passed wherever a COM optional argument should keep its default.
      /// </summary>
      protected readonly object Missing = Type.Missing;

      //--------------
      // IDisposable
      //--------------

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      private bool disposed = false;
      /// <summary>
      /// Controls are disposed only when called from Dispose(). On the finalizer path they may
      /// already have been finalized, so only the bar's own COM reference is released. The flag
      /// makes repeated calls do nothing more.
      /// </summary>
      private void Dispose(bool disposing)
      {
         if ( ! disposed)
         {
            if ( disposing )
            {
               // Dispose child objects here
               foreach ( CommandBarControl control in Controls )
                  control.Dispose();
               // Leaves Controls empty, so a later ToString or Attach sees none of the released
               // wrappers.
               Controls.Clear();
            }

            // Release native resources here
            if ( msoBar != null )
            {
               // Releasing drops this wrapper's hold on the native bar; the bar itself stays in
               // the host application.
               if (Marshal.IsComObject(msoBar)) Marshal.ReleaseComObject(msoBar);
               msoBar = null;
            }

         }
         disposed = true;
      }

      ~CommandBar()
      {
         Dispose(false);
      }

   }
   /// <summary>
   /// Raised for attach-state errors and for failures while creating a bar.
   /// </summary>
   public class CommandBarException: Rennonor.Exceptions.RennonorException
   {
      public CommandBarException(string message):
         base(message)
      {
      }
      public CommandBarException(string message, Exception innerException):
         base(message, innerException)
      {
      }
   }
   //-----------------------------------------------------------------------------

   public abstract class CommandBarControl : IDisposable
   {
	  //-----------------------------------
      // Protected Constructor/initializer
      //-----------------------------------

      protected CommandBarControl()
      {
         // The default caption is the prefix followed by the subclass's full type name, e.g.
         // "_CommandBarControl JalveTix.AddIns.CommandBarCombo" for a combo built without a
         // caption.
         Construct( "_CommandBarControl "+GetType().FullName);
      }
      //-------------------------

      protected CommandBarControl(string caption)
      {
         Construct(caption);
      }
      //-------------------------

      protected void Construct(string caption)
      {
         // set default properties
         m_BeginGroup = false;
         // Defaults for an unattached control: visible, enabled, no group separator, empty
         // description and tooltip, and a plain button type that subclass constructors overwrite.
         m_Caption = caption;
         m_DescriptionText = "";
         m_Enabled = true;
         m_TooltipText = "";
         m_Type = Microsoft.Office.Core.MsoControlType.msoControlButton;
         m_Visible = true;
      }
      //-------------------------

      public void Attach(Microsoft.Office.Core.CommandBarControls controls)
      {
         // Creates the native control inside the given collection, then lets the subclass hook
         // events and push its own stored values through OnCreated. A wrapper that is already
         // attached throws rather than creating a second native control.
         if (msoControl != null)
            throw new CommandBarControlException("already attached");
         CreateControl(controls);
         OnCreated();
      }
      //------------------
      // Public Methods
      //------------------

		public bool BeginGroup
		{
			// Every property here follows one pattern. The private field always takes the written
			// value, and so does the native control when attached. Reads come from the native
			// control once attached, so changes made on the native side show up, and from the
			// field otherwise.
			get => IsAttached ? msoControl.BeginGroup : m_BeginGroup;
			set
			{
				m_BeginGroup = value;
				if (IsAttached)
					msoControl.BeginGroup = value;
			}
		}
		//-------------------------

		public string Caption
		{
			get => IsAttached ? msoControl.Caption : m_Caption;
			set
			{
				m_Caption = value;
				if (IsAttached)
					msoControl.Caption = value;
			}
		}
		//-------------------------

		public string DescriptionText
		{
			get => IsAttached ? msoControl.DescriptionText : m_DescriptionText;
			set
			{
				m_DescriptionText = value;
				if (IsAttached)
					msoControl.DescriptionText = value;
			}
		}
		//-------------------------

		public bool Enabled
		{
			get => IsAttached ? msoControl.Enabled : m_Enabled;
			set
			{
				m_Enabled = value;
				if (IsAttached)
					msoControl.Enabled = value;
			}
		}
		//-------------------------

		public string TooltipText
		{
			get => IsAttached ? msoControl.TooltipText : m_TooltipText;
			set
			{
				m_TooltipText = value;
				if (IsAttached)
					msoControl.TooltipText = value;
			}
		}
		//-------------------------

		public Microsoft.Office.Core.MsoControlType Type
		{
			get => IsAttached ? msoControl.Type : m_Type;
			set
			{
				// Before Attach this only records the type that CreateControl will use. After
				// Attach the native type can no longer change, so the setter throws.
				m_Type = value;
				if (IsAttached)
					throw new CommandBarControlException("once attached, Type cannot be assigned to -- it is read only");
			}
		}
		//-------------------------

		public bool Visible
		{
			get => IsAttached ? msoControl.Visible : m_Visible;
			set
			{
				m_Visible = value;
				if (IsAttached)
					msoControl.Visible = value;
			}
		}
		//-------------------------

		public override string ToString()
		{
			// Strips accelerator ampersands and ellipses for display, so "&Options..." becomes
			// "Options", and appends <unbound> when no native control exists yet.
			string text = Caption.Replace("&", "").Replace("...", "");
			if (msoControl == null)
				text += "<unbound>";
			return text;
		}

		//---------------------------

		protected virtual void OnCreated()
		{
		}
		//-----------------
		// Protected Methods
		//-----------------

		protected void CreateControl(Microsoft.Office.Core.CommandBarControls controls)
		{
			// Adds the native control with the stored type and leaves Id, Parameter and Before at
			// their defaults; the final true makes the control temporary. The tag is set before
			// the stored properties are copied across. Every failure is rethrown as one
			// CommandBarControlException with the cause inside.
			try
			{
				// Create the button control
				msoControl = controls.Add(m_Type, Missing, Missing, Missing, true);
				if (msoControl == null)
					throw new CommandBarControlException("can't create control");

				// Assign the tag
				msoControl.Tag = MakeTag();

				// Set the properties
				msoControl.BeginGroup = m_BeginGroup;
				msoControl.Caption = m_Caption;
				msoControl.DescriptionText = m_DescriptionText;
				msoControl.Enabled = m_Enabled;
				msoControl.TooltipText = m_TooltipText;
				msoControl.Visible = m_Visible;
			}
			catch (Exception e)
			{
				throw new CommandBarControlException("error creating control", e);
			}
		}
		//-----------------------

		private static int instance = 0;

		/// <summary>
		/// The counter is static on the base class, so all control types share it. A button created
		/// first and a combo created second get tags ending ".1" and ".2", e.g.
		/// JalveTix.AddIns.CommandBarCombo.2.
		/// </summary>
		private string MakeTag()
		{
			return GetType().FullName+"."+(++instance);
		}
		//-----------------------

		protected bool            IsAttached  { get { return ( msoControl != null); } }
		protected readonly object Missing     = System.Reflection.Missing.Value;

      //-----------
      // Variables
      //-----------

      protected Microsoft.Office.Core.CommandBarControl msoControl   = null;

      /// <summary>
      /// Values used before Attach and copied into the native control by CreateControl; the setters
      /// keep them current afterwards as well.
      /// </summary>
      private bool                           m_BeginGroup;
      private string                         m_Caption;
      private string                         m_DescriptionText;
      private bool                           m_Enabled;
      private string                         m_TooltipText;
      private Microsoft.Office.Core.MsoControlType m_Type;
      private bool                           m_Visible;

      //--------------
      // IDisposable
      //--------------

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      private bool disposed = false;
      /// <summary>
      /// Base disposal only releases the COM reference; subclasses unhook their native events first
      /// and then call this. After the release IsAttached is false, so property reads fall back to
      /// the stored fields.
      /// </summary>
      protected virtual void Dispose(bool disposing)
      {
         if ( ! disposed)
         {
            if ( disposing )
            {
               // Nothing is disposable yet...
            }

            // We are also disposable
            if ( msoControl != null )
            {
               if (Marshal.IsComObject(msoControl)) Marshal.ReleaseComObject(msoControl);
               msoControl = null;
            }
         }
         disposed = true;
      }

      ~CommandBarControl()
      {
         Dispose(false);
      }
   }
   //-----------------------------------------------------------------------------

   public class CommandBarButton : CommandBarControl
   {
      public CommandBarButton():
         this("_CommandBarButton")
      {
      }
      //-------------------------

      private bool disposed = false;

      /// <summary>
      /// Starts as a caption-only button with no icon. Setting Icon to null runs AdjustStyle, which
      /// leaves the caption style alone because there is no face.
      /// </summary>
      public CommandBarButton(string caption):
         base(caption)
      {
         Type = Microsoft.Office.Core.MsoControlType.msoControlButton;
         Style = Microsoft.Office.Core.MsoButtonStyle.msoButtonCaption;
         Icon = null;
      }
      //-------------------------

      public Microsoft.Office.Core.MsoButtonStyle Style
      {
         get => IsAttached ? Button.Style : m_Style;
			set
			{
				m_Style = value;
				if (IsAttached)
					Button.Style = value;
			}
		}
		//-------------------------

		public int FaceId
		{
			// Zero means no built-in face. Setting a face id corrects Style through AdjustStyle
			// before the native face changes.
			get => IsAttached ? Button.FaceId : m_FaceId;
			set
			{
				m_FaceId = value;
				AdjustStyle();
				if (IsAttached)
					Button.FaceId = value;
			}
		}
		//-------------------------

		public Icon Icon
		{
			get => m_Icon;
			set
			{
				// The icon is kept only in the wrapper. When attached, SetFace draws it onto the
				// native button, where it takes precedence over FaceId.
				m_Icon = value;
				AdjustStyle();
				if (IsAttached)
					SetFace();
			}
		}
		//-------------------------------

		public event EventHandler Clicked;
		//-------------------

		protected Microsoft.Office.Core.CommandBarButton Button => (Microsoft.Office.Core.CommandBarButton) msoControl;
		//-------------------------

		protected virtual void OnClick()
		{
			// Raised from the native Click through Button_Click; the sender is this wrapper, not
			// the COM button.
			if (Clicked != null)
				Clicked(this, System.EventArgs.Empty);
		}
		//-------------------

		private void AdjustStyle()
		{
			// Keeps Style consistent with whether the button has a face, meaning a nonzero FaceId
			// or an Icon. For example, FaceId 5 on a msoButtonCaption button captioned Send gives
			// msoButtonIconAndCaption, or msoButtonIcon if the caption is empty. Clearing both
			// FaceId and Icon on an icon style drops back to msoButtonCaption.
			bool face = (m_FaceId != 0 ||
				  m_Icon != null);
			bool face_style = false;

			// Style is read through the property, so once attached this checks the native button's
			// current style. Only the five styles below count as showing a face.
			switch (Style)
			{
				case Microsoft.Office.Core.MsoButtonStyle.msoButtonIcon:
				case Microsoft.Office.Core.MsoButtonStyle.msoButtonIconAndCaption:
				case Microsoft.Office.Core.MsoButtonStyle.msoButtonIconAndWrapCaption:
				case Microsoft.Office.Core.MsoButtonStyle.msoButtonIconAndCaptionBelow:
				case Microsoft.Office.Core.MsoButtonStyle.msoButtonIconAndWrapCaptionBelow:
					face_style = true;
					break;

				default:
					break;
			}

			// need an icon and incorrect style?
			//
			if (face && ! face_style)
			{
				Style = (Caption.Length > 0) ?
				  Microsoft.Office.Core.MsoButtonStyle.msoButtonIconAndCaption :
				  Microsoft.Office.Core.MsoButtonStyle.msoButtonIcon;
			}
			// no icon, wrong style
			//
			if (  ! face)
			{
				if ( face_style )
					Style = Microsoft.Office.Core.MsoButtonStyle.msoButtonCaption;
			}
		}
		//-------------------
		// Private Methods
		//-------------------

		private void SetFace()
		{
			// The icon wins; FaceId is tried only when there is no icon or drawing it failed.
			if ( ! SetFaceIcon())
				SetFaceId();
		}
		//-------------------------

		private bool SetFaceId()
		{
			// A failure to set the face id is logged and reported as false rather than thrown.
			if (m_FaceId != 0)
			{
				try
				{
					Button.FaceId = m_FaceId;
					return true;
				}
				catch (Exception e)
				{
					Log.Error(e, "can't set button FaceId="+m_FaceId);
				}
			}
			return false;
		}
		//-------------------------

		private bool SetFaceIcon()
		{
			if (m_Icon == null)
				return false;

			// Versions below 11 go through the clipboard-based copy and paste of the face; later
			// ones set Picture and Mask directly.
			if (ApplicationObject.CurrentOutlookVersion < 11)
				return SetFaceIconPreOutlook2003();
			else
				return SetFaceIconPostOutlook2003();
		}
		//-------------------------

		private bool SetFaceIconPreOutlook2003()
		{
			bool success = true;

			// The clipboard is borrowed: its content is saved first and put back in the finally
			// block, whatever happens in between.
			IDataObject save_cb = null;
			try
			{
				try
				{
					save_cb = System.Windows.Forms.Clipboard.GetDataObject();
				}
				catch (Exception e)
				{
					Log.Error(e, "can't read clipboard");
				}

				// Assume the button has an existing icon and get it for consideration
				// Unfortunately we cannot get the icon's properties -- that is a MS bug

				Bitmap icon = null;
				IDataObject existing_cb;
				try
				{
					// CopyFace puts the button's current face on the clipboard, which is read back
					// as a bitmap to draw onto. If that fails or yields no bitmap, icon stays
					// null.
					Button.CopyFace();
					existing_cb = System.Windows.Forms.Clipboard.GetDataObject();
					if (existing_cb != null)
						icon = existing_cb.GetData(typeof(System.Drawing.Bitmap)) as Bitmap;
				}
				catch (Exception e)
				{
					Log.Error(e, "can't read the existing button face");
				}

				// don't have an icon, or it was indexed, create 24 bit, blank one.
				// (odd combinations of bits/pixel seem to cause bizarre failures).
				if (icon == null || (icon.PixelFormat & PixelFormat.Indexed) != 0)
				{
					// The fallback canvas is the size of the icon and filled with the system
					// control colour, so the area around the icon matches the bar.
					icon = new Bitmap(m_Icon.Width, m_Icon.Height); // 24 bit
					using (Graphics g = Graphics.FromImage(icon))
					{
						g.Clear(System.Drawing.SystemColors.Control);
					}
				}

				// center new icon in the button face... drawing it into
				// the clipboard picture (the existing/fake whatever).
				//
				Size offset;
				using (Graphics g = Graphics.FromImage(icon))
				{
					// Centering example: a 24x24 face with a 16x16 icon gives offset 8x8 and draws
					// at (4,4). A 16x16 face with a 32x32 icon gives a negative offset, clamped to
					// 0, so the icon is drawn from the top-left corner and clipped.
					offset = icon.Size - m_Icon.Size;
					if (offset.Width  < 0) offset.Width  = 0;
					if (offset.Height < 0) offset.Height = 0;
					g.DrawIcon(m_Icon, offset.Width/2, offset.Height/2);
				}
				Log.Debug("attempting paste of pre-ol2003 commandbar button bitmap size={0}, pixelformat={1}",
					icon.Size, icon.PixelFormat);

				// set the clipboard to the spiffy icon and paste it
				//
				System.Windows.Forms.Clipboard.SetDataObject(icon, false);
				// Passing false to SetDataObject above keeps the bitmap on the clipboard only
				// while this process runs; PasteFace then copies it onto the button.
				Button.PasteFace();
			}
			catch (Exception e)
			{
				// Any failure after the clipboard was saved ends here. The method reports false,
				// and the finally block still restores the clipboard.
				Log.Error(e, "Could not set icon correctly");
				success = false;
			}
			finally
			{
				// try to restore the clibboard data even if icon setting entirely failed.
				try
				{
					// When the original clipboard could not be read, an empty text object goes
					// there instead, so the drawn bitmap does not stay behind.
					if (save_cb == null)
						save_cb = new DataObject(DataFormats.Text, "");
					System.Windows.Forms.Clipboard.SetDataObject(save_cb);
				}
				catch (Exception e)
				{
					Log.Error(e, "Couldn't restore data object");
				}
			}

			return success;
		}
		//-------------------------

		private bool SetFaceIconPostOutlook2003()
		{
			bool success = true;
			try
			{
				// The mask is built in place. The top-left pixel's colour is taken as the
				// background, each pixel of that colour turns white and every other pixel black.
				// An icon drawn on a magenta backdrop thus gives a mask that is white where the
				// magenta was and black over the drawing.
				Bitmap bitmap = m_Icon.ToBitmap();
				Color transparent = bitmap.GetPixel(0,0);
				for (int x = 0; x < bitmap.Width; x++)
				{
					for (int y = 0; y < bitmap.Height; y++)
					{
						Color c = bitmap.GetPixel(x, y);
						if (c == transparent)
							bitmap.SetPixel(x, y, Color.White);
						else
							bitmap.SetPixel(x, y, Color.Black);
					}
				}

				// A fresh bitmap is made for Picture because the first one has been overwritten
				// with the mask. Each picture holds its own copy, so the bitmaps and the host go
				// once the pictures are made.
				using (var ah = new MyAxHost())
				using (Bitmap picture = m_Icon.ToBitmap())
				{
					Button.Picture	= ah.IPictureDisp(picture);
					Button.Mask    = ah.IPictureDisp(bitmap);
				}
				bitmap.Dispose();

			}
			catch (Exception e)
			{
				// Errors are logged and returned as false, so SetFace falls back to FaceId.
				Log.Error(e, "Couldn't set the command bar button for OL2003");
				success = false;
			}

			return success;
		}
		//-------------------------

		private void Button_Click(
			Microsoft.Office.Core.CommandBarButton Ctrl,
			ref bool CancelDefault)
		{
			// CancelDefault is left unchanged.
			OnClick();
		}
		//--

		protected override void OnCreated()
		{
			// The style and face chosen before Attach go to the native button now.
			base.OnCreated();
			// Dispose unhooks with a fresh delegate; delegate equality by target and method makes
			// that removal match this one.
			Button.Click += new Microsoft.Office.Core._CommandBarButtonEvents_ClickEventHandler(Button_Click);
			Button.Style = m_Style;
			SetFace();
		}

		protected override void Dispose(bool disposing)
		{
			// Unhooking happens only while still attached, because Button casts msoControl, and
			// before base.Dispose releases and nulls it. This class keeps its own disposed flag
			// because the base one is private.
			if (!disposed && IsAttached)
				Button.Click -= new Microsoft.Office.Core._CommandBarButtonEvents_ClickEventHandler(Button_Click);
			disposed = true;
			base.Dispose(disposing);
		}
		//--

		private class MyAxHost : AxHost
		{
			/// <summary>
			/// Subclassing AxHost gives access to its protected static GetIPictureDispFromPicture,
			/// which wraps an Image as an OLE picture for the Picture and Mask properties.
			/// </summary>
			public MyAxHost()
				: base("59EE46BA-677D-4D20-BF10-8D8067CB8B33") { }

			// for help see: http://msdn.microsoft.com/en-us/library/system.windows.forms.axhost.getifcfromappropriateinterface(VS.80).aspx
			public IPictureDisp IPictureDisp(Image image)
			{
				return GetIPictureDispFromPicture(image) as IPictureDisp;
			}
		}
		//-------------------

		private Icon m_Icon;
		private int m_FaceId;
		private Microsoft.Office.Core.MsoButtonStyle m_Style;
	}
	//-----------------------------------------------------------------------------

	public class CommandBarCollection : System.Collections.CollectionBase
	{

		/// <summary>
		/// A zero-based typed list of CommandBar. The On* hooks reject every other type, and null
		/// too, since null is not a CommandBar.
		/// </summary>
		public CommandBar this[int index]
		{
			get => (CommandBar) List[index];
			set => List[index] = value;
		}

		public int Add(CommandBar value)
		{
			return List.Add(value);
		}

		public int IndexOf(CommandBar value)
		{
			return List.IndexOf(value);
		}

		public void Insert(int index, CommandBar value)
		{
			List.Insert(index, value);
		}

		public void Remove(CommandBar value)
		{
			List.Remove(value);
		}

		public bool Contains(CommandBar value)
		{
			return (List.Contains(value));
		}

		protected override void OnInsert(int index, object value)
		{
			if (!(value is CommandBar))
				throw new ArgumentException("value must be of type CommandBar.","value");
		}

		protected override void OnRemove(int index, object value)
		{
			if (!(value is CommandBar))
				throw new ArgumentException("value must be of type CommandBar.","value");
		}

		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if (!(newValue is CommandBar))
				throw new ArgumentException("newValue must be of type CommandBar.","newValue");
		}

		protected override void OnValidate(object value)
		{
			if (!(value is CommandBar))
				throw new ArgumentException("value must be of type CommandBar.");
		}
	}
	//------------------------

	public class CommandBarCombo : CommandBarControl
	{

   public CommandBarCombo():
      base()
   {
      // Both constructors switch the type to a combo box before attach; the parameterless one
      // takes its caption from the base default.
      Type = Microsoft.Office.Core.MsoControlType.msoControlComboBox;
   }

   public CommandBarCombo(string caption):
      base(caption)
   {
      Type = Microsoft.Office.Core.MsoControlType.msoControlComboBox;
	}
	//---------------------------

	public string Text
	{
		get => IsAttached ? Combo.Text : m_Text;
		set
		{
			m_Text = value;
			if (IsAttached)
				Combo.Text = value;
		}
	}
	//---------------------------

	public int Width
	{
		get => IsAttached ? Combo.Width : m_Width;
		set
		{
			m_Width = value;
			if (IsAttached)
				Combo.Width = value;
		}
	}
	//-----------------

	public void AddItem(string text, int index)
	{
		// The index is 1-based, as in the native combo, and text longer than 64 characters is cut
		// to its first 64. The stored list changes first, so an index beyond count+1 throws from
		// ArrayList.Insert before the native combo is touched. With items a,b, AddItem(c,2) gives
		// a,c,b, and AddItem(d,4) then gives a,c,b,d.
		if (index < 1)
			throw new ArgumentOutOfRangeException("index", index,
			"index must be 1..count");
		if (text.Length > 64)
			text = text.Substring(0, 64);
		m_Items.Insert(index-1, text);
		if (IsAttached)
			Combo.AddItem(text, index);
	}
	//-----------------

	public void RemoveItem(int index)
	{
		// Valid indexes are 1..count; RemoveItem(1) on a,c,b leaves c,b.
		if (index < 1 || index > m_Items.Count)
			throw new ArgumentOutOfRangeException("index", index,
			  "index must be 1..count");
		m_Items.RemoveAt(index-1);
		if (IsAttached)
			Combo.RemoveItem(index);
	}
	//-----------------

	public void Clear()
	{
		// Both lists are cleared together so they stay index-aligned.
		m_Items.Clear();
		if (IsAttached)
			Combo.Clear();
	}
	//---------------------------

	public event EventHandler Changed;
	//-----------------
	// Protected...
	//-----------------

	protected virtual void OnChange()
	{
		if (Changed != null)
			Changed(this, System.EventArgs.Empty);
	}
	//----------------------------

	protected Microsoft.Office.Core.CommandBarComboBox Combo => (Microsoft.Office.Core.CommandBarComboBox) msoControl;
	//-----------
	// Private...
	//-----------

	private void Combo_Change(
	  Microsoft.Office.Core.CommandBarComboBox Ctrl)
	{
		// Forwards the native Change; the COM combo argument is not passed on.
		OnChange();
	}

	protected override void OnCreated()
	{
		// The text, width and items kept before Attach go to the native combo now.
		base.OnCreated();
		Combo.Change += new Microsoft.Office.Core._CommandBarComboBoxEvents_ChangeEventHandler(Combo_Change);
		Combo.Text = m_Text;
		Combo.Width = m_Width;
		// Items are replayed in order at 1-based positions, item 0 going to position 1, so the
		// native list matches m_Items.
		for (int i = 0; i < m_Items.Count; i++)
			Combo.AddItem((string) m_Items[i], i + 1);
	}

	protected override void Dispose(bool disposing)
	{
		// As with the button, unhooking has to come before base.Dispose nulls msoControl.
		if (!disposed && IsAttached)
			Combo.Change -= new Microsoft.Office.Core._CommandBarComboBoxEvents_ChangeEventHandler(Combo_Change);
		disposed = true;
		base.Dispose(disposing);
	}

		private string  m_Text = "";
		/// <summary>
		/// Width used when the combo is created, unless it was set earlier.
		/// </summary>
		private int     m_Width = 200;
		private ArrayList m_Items = new ArrayList();
		private bool    disposed = false;
	}
	//----------------------------------------

	public class CommandBarControlException: Rennonor.Exceptions.RennonorException
	{
		public CommandBarControlException(string message):
			base(message)
		{
		}
		public CommandBarControlException(string message, Exception innerException):
			base(message, innerException)
		{
		}
	}
	//-----------------------------------------------------------------------------

	public class CommandBarControlCollection : System.Collections.CollectionBase
	{

		public CommandBarControl this[int index]
		{
			get => (CommandBarControl) List[index];
			set => List[index] = value;
		}

		public int Add(CommandBarControl value)
		{
			return List.Add(value);
		}

		public int IndexOf(CommandBarControl value)
		{
			return List.IndexOf(value);
		}

		public void Insert(int index, CommandBarControl value)
		{
			List.Insert(index, value);
		}

		public void Remove(CommandBarControl value)
		{
			List.Remove(value);
		}

		public bool Contains(CommandBarControl value)
		{
			return (List.Contains(value));
		}

		protected override void OnInsert(int index, object value)
		{
			if (!(value is CommandBarControl))
				throw new ArgumentException("value must be of type CommandBarControl.","value");
		}

		protected override void OnRemove(int index, object value)
		{
			if (!(value is CommandBarControl))
				throw new ArgumentException("value must be of type CommandBarControl.","value");
		}

		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if (!(newValue is CommandBarControl))
				throw new ArgumentException("newValue must be of type CommandBarControl.","newValue");
		}

		protected override void OnValidate(object value)
		{
			if (!(value is CommandBarControl))
				throw new ArgumentException("value must be of type CommandBarControl.");
		}
	}

	//--------------------------------------------------------------------

	public class CommandBarPopup : CommandBarControl
	{

		public CommandBarPopup():
			this("CommandBarPopup")
		{
		}
		//-----------------
		// Public
		//-----------------

		public CommandBarPopup(string caption):
			base(caption)
		{
			// Every popup owns a child CommandBar. Controls added to CommandBar.Controls before
			// the popup is attached appear on its submenu.
			Type = Microsoft.Office.Core.MsoControlType.msoControlPopup;
			CommandBar = new CommandBar();
		}

		
		public CommandBar CommandBar = null;

		private bool disposed = false;

		// Protected...
		//-------------

		protected override void OnCreated()
		{
			base.OnCreated();
			// The child bar adopts the native popup's own sub-bar through the overload that clears
			// existing controls, so Name, Position and the other bar fields play no part here.
			if (CommandBar != null)
				CommandBar.Attach(Popup.CommandBar);
		}

		protected Microsoft.Office.Core.CommandBarPopup Popup => (Microsoft.Office.Core.CommandBarPopup) msoControl;
		//-----------------
		// IDisposable
		//-----------------

		protected override void Dispose(bool selfDisposed)
		{
		if ( ! disposed)
		{
			try
			{
			// The flag is set first, so a repeated call does nothing more. An exception while
			// disposing the child bar is logged, and the finally block always lets the base
			// release the popup's COM reference.
			disposed = true;

			if ( selfDisposed )
			{
				try
				{
					CommandBar.Dispose();
				}
				catch (Exception e)
				{
					Log.Error(e, "Ignoring exception during Dispose()");
				}

				CommandBar = null;

			}
			}
			finally
			{
			base.Dispose(selfDisposed);
			}
		}
		}    
    
	}
	//-----------------------------------------------------------------

	public class Explorer : Rennonor.Interop.COMObject
	{

		public delegate void ExplorerEventHandler(object sender, EventArgs e);

		/// <summary>
		/// The event interface is cast from the same COM object that is wrapped, and Close and
		/// ViewSwitch are subscribed at once.
		/// </summary>
		public Explorer(Microsoft.Office.Interop.Outlook.Explorer explorer) : base(explorer)
		{
			this.explorer = explorer;
			explorerEvents = (Microsoft.Office.Interop.Outlook.ExplorerEvents_Event) explorer;
			explorerEvents.Close += new Microsoft.Office.Interop.Outlook.ExplorerEvents_CloseEventHandler(ExplorerEvents_Close);
			explorerEvents.ViewSwitch += new Microsoft.Office.Interop.Outlook.ExplorerEvents_ViewSwitchEventHandler(ExplorerEvents_ViewSwitch);
		}

		/// <summary>
		/// Unsubscribes once, releases the cached CommandBars reference and drops the explorer
		/// fields; base.Dispose runs on every call.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!disposed && explorerEvents != null)
			{
				explorerEvents.Close -= new Microsoft.Office.Interop.Outlook.ExplorerEvents_CloseEventHandler(ExplorerEvents_Close);
				explorerEvents.ViewSwitch -= new Microsoft.Office.Interop.Outlook.ExplorerEvents_ViewSwitchEventHandler(ExplorerEvents_ViewSwitch);
				if (commandbars != null && Marshal.IsComObject(commandbars)) Marshal.ReleaseComObject(commandbars);
				commandbars = null;
				explorerEvents = null;
				explorer = null;
			}
			disposed = true;
			base.Dispose(disposing);
		}

		public bool              IsCreated   { get { return(isCreated);}}
		/// <summary>
		/// Fetched on first use and cached, so repeated reads return the same reference, which
		/// Dispose releases. It is typed object, which fits CommandBar.Attach(object).
		/// </summary>
		public object            CommandBars
		{
			get
			{
			if (commandbars == null)
				commandbars = explorer.CommandBars;
			return commandbars;
			}
		}
		//-----------------
		// Events...
		//-----------------

		public event ExplorerEventHandler        Closed;
		public event ExplorerEventHandler        Created;
		//-----------------
		// Private...
		//-----------------

		private void OnClosed()
		{
			// Handlers receive null rather than EventArgs.Empty as their event argument.
			if (Closed != null)
				Closed(this, null);
		}

		private void OnCreated()
		{
			if (Created != null)
				Created(this, null);
		}
		//---------------------

		private void ExplorerEvents_Close()
		{
			// Exceptions from subscribers are logged here rather than passed back into the COM
			// event call.
			try
			{
				OnClosed();
			}
			catch (Exception e)
			{
				Log.Error(e, "Unexpected exception in explorer_event_close: {0}");
			}
		}
		//---------------------

		private void ExplorerEvents_ViewSwitch()
		{
			try
			{
				// Created is raised on the first ViewSwitch only; isCreated latches, so later view
				// changes raise nothing.
				if (!isCreated)
				{
					isCreated = true;
					OnCreated();
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "unexpected exception in Explorer_Event_ViewSwitch");
			}
		}
		//---------------------

		private Microsoft.Office.Interop.Outlook.Explorer              explorer;
		private Microsoft.Office.Interop.Outlook.ExplorerEvents_Event explorerEvents;
		private Microsoft.Office.Core.CommandBars                     commandbars;
		private bool                                                  isCreated;
		private bool                                                  disposed;
	}

	//-----------------------------------------------------------------

	public class Inspector : Rennonor.Interop.COMObject
	{
		public delegate void InspectorEventHandler(object sender, EventArgs e);

		/// <summary>
		/// Forwards the inspector window's Close as Closed.
		/// </summary>
		public Inspector(Microsoft.Office.Interop.Outlook.Inspector inspector) : base(inspector)
		{
			this.inspector = inspector;
			inspectorEvents = (Microsoft.Office.Interop.Outlook.InspectorEvents_Event) inspector;
			inspectorEvents.Close += new Microsoft.Office.Interop.Outlook.InspectorEvents_CloseEventHandler(InspectorEvents_Close);
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed && inspectorEvents != null)
			{
				inspectorEvents.Close -= new Microsoft.Office.Interop.Outlook.InspectorEvents_CloseEventHandler(InspectorEvents_Close);
				inspectorEvents = null;
				inspector = null;
			}
			disposed = true;
			base.Dispose(disposing);
		}

		public event InspectorEventHandler Closed;
		//---------------------

		private void InspectorEvents_Close()
		{
			// Closed fires at most once. After the handlers run, or throw and are logged, all
			// subscribers are dropped, so a later Close raises nothing.
			if (Closed != null)
			{
				try
				{
					Closed(this, null);
				}
				catch (Exception e)
				{
					Log.Debug("Unhandled exception in Inspector Send Msg handler: " + e.ToString());
				}
				Closed = null;
			}
		}
		//---------------------

		private Microsoft.Office.Interop.Outlook.Inspector               inspector;
		private Microsoft.Office.Interop.Outlook.InspectorEvents_Event  inspectorEvents;
		private bool                                                     disposed;
	}
	//---------------

	public class RemoveBar
	{
		public static void CleanupBar(ApplicationObject appObj, string name)
		{
			Microsoft.Office.Interop.Outlook.Application app = null;
			Microsoft.Office.Interop.Outlook.NameSpace ns = null;
			Microsoft.Office.Interop.Outlook.Explorers explorers = null;

			try
			{
				app = appObj.OutlookApp;
				ns = app.GetNamespace("MAPI");
				explorers = app.Explorers;

				var commandBars = new System.Collections.ArrayList();

				// With no explorer open, the Inbox is displayed so that one exists. The loop below
				// polls every 100 ms and returns only once Explorers reports a window, blocking
				// the calling thread meanwhile.
				if (explorers.Count == 0)
				{
					Microsoft.Office.Interop.Outlook.MAPIFolder inbox = ns.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderInbox);
					inbox.Display();
				}

				while (explorers.Count == 0)
				{
					System.Threading.Thread.Sleep(100);
				}

				// Outlook collections are 1-based, so i runs from 1 to Count. Bars that do not
				// match are released at once; matching ones are kept for deletion.
				for (int i = 1; i <= explorers.Count; i++)
				{
					Microsoft.Office.Interop.Outlook.Explorer exp = explorers[i];
					Microsoft.Office.Core.CommandBars cbars = exp.CommandBars;

					foreach (Microsoft.Office.Core.CommandBar commandBar in cbars)
						if (string.Compare(commandBar.Name, name, true) == 0)
							commandBars.Add(commandBar);
						else
							if (Marshal.IsComObject(commandBar)) Marshal.ReleaseComObject(commandBar);

					if (Marshal.IsComObject(exp)) Marshal.ReleaseComObject(exp);
					exp = null;
				}

				// Deletion waits until every explorer has been scanned, so no bar collection
				// changes while it is being enumerated.
				foreach (Microsoft.Office.Core.CommandBar commandBar in commandBars)
				{
					commandBar.Delete();
					if (Marshal.IsComObject(commandBar)) Marshal.ReleaseComObject(commandBar);
				}
			}
			catch (Exception ex)
			{
				// Any failure is written to the console and not rethrown; the finally block
				// releases the explorers collection and the namespace either way.
				Console.WriteLine("RemoveBar Exception " + ex.ToString());
			}
			finally
			{
				if (explorers != null)
				{
					if (Marshal.IsComObject(explorers)) Marshal.ReleaseComObject(explorers);
					explorers = null;
				}

				if (ns != null)
				{
					if (Marshal.IsComObject(ns)) Marshal.ReleaseComObject(ns);
					ns = null;
				}
			}
		}
	}
	#endregion
	//-----------
}
