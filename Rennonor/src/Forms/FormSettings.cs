using System;
using System.Collections;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace Rennonor.Forms
{
	/// <summary>
	/// Hooks a form's Load and Closed events and walks the FormSetting attributes declared on that
	/// form's class.
	/// </summary>
	[ToolboxItem(true), Designer(typeof(FormSettingsDesigner))]
	public class FormSettings : System.ComponentModel.Component
	{
		protected Form m_Form;
		private Hashtable m_Settings;

		public FormSettings(System.ComponentModel.IContainer container) : this()
		{
			container.Add(this);
		}

		public FormSettings()
		{
			InitializeComponent();
			m_Form = null;
			m_Settings = new Hashtable();
		}

		/// <summary>
		/// The store is per user and per assembly of the form's type. m_Form must be set before
		/// this is called, or it throws.
		/// </summary>
		protected virtual Stream GetStream( System.IO.FileMode mode )
		{
			IsolatedStorageFile store = null;
			try
			{
				store = IsolatedStorageFile.GetStore( IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, m_Form.GetType().Assembly );
				return new IsolatedStorageFileStream( MakeFileName(), mode, store );
			}
			finally
			{
				if ( store != null ) store.Close();
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing &&(components != null) ) components.Dispose();
			base.Dispose( disposing );
		}

		/// <summary>
		/// The form whose settings are kept. The designer writes it into the form's code, which
		/// sets it again at run time.
		/// </summary>
		public Form Form
		{
			get { return m_Form; }
			set { DesignerSetForm(value); }
		}

		/// <summary>
		/// The old form's handlers are removed before the new ones are added, so switching forms
		/// never doubles them. In design mode no events are hooked at all.
		/// </summary>
		internal void DesignerSetForm(Form form)
		{
			if (!DesignMode && m_Form != null)
			{
				m_Form.Load -= new EventHandler(Form_Load);
				m_Form.Closed -= new EventHandler(Form_Closed);
			}
			m_Form = form;
			if (!DesignMode && m_Form != null)
			{
				m_Form.Load += new EventHandler(Form_Load);
				m_Form.Closed += new EventHandler(Form_Closed);
			}
		}

		private void Form_Load(object sender, System.EventArgs e)
		{
			LoadSettings();
		}
		private void Form_Closed( object sender, System.EventArgs e )
		{
			SaveSettings();
		}

		private void LoadSettings()
		{
			Stream stream = null;
			try
			{
				// Before the first save there is no settings file yet; an empty one is made, and the
				// form keeps its own values.
				stream = GetStream( FileMode.OpenOrCreate );
				if ( stream.Length == 0 ) return;
				m_Settings = (Hashtable) new BinaryFormatter().Deserialize( stream );
				foreach( FormSettingAttribute setting in GetAttributes() )
					if ( m_Settings.Contains( setting.Property ) ) SetValue( setting.Property, m_Settings[setting.Property] );
			}
			finally
			{
				if ( stream != null ) stream.Close();
			}
		}

		private void SaveSettings()
		{
			Stream stream = null;
			try
			{
				// FileMode.Create truncates any existing settings file.
				stream = GetStream( FileMode.Create );
				foreach( FormSettingAttribute setting in GetAttributes() )
					m_Settings[setting.Property] = GetValue(setting.Property);
				new BinaryFormatter().Serialize( stream, m_Settings );
			}
			finally
			{
				if ( stream != null ) stream.Close();
			}
		}

		private object[] GetAttributes()
		{
			return m_Form.GetType().GetCustomAttributes(typeof(FormSettingAttribute), true);
		}
		/// <summary>
		/// Each dotted segment is read as a public property, starting from the form: "A.B" reads
		/// the form's A, then B on that. An unknown name makes GetProperty return null, and the
		/// next call throws.
		/// </summary>
		private object GetValue(string property)
		{
			object result = m_Form;
			foreach(string segment in property.Split(new char[] { '.' }))
			{
				result = result.GetType().GetProperty(segment).GetValue(result, null);
			}
			return result;
		}
		/// <summary>
		/// Sets the property the path names, read the way GetValue reads it.
		/// </summary>
		private void SetValue(string property, object value)
		{
			int dot = property.LastIndexOf('.');
			object owner = dot < 0 ? m_Form : GetValue(property.Substring(0, dot));
			owner.GetType().GetProperty(property.Substring(dot + 1)).SetValue(owner, value, null);
		}
		/// <summary>
		/// A form named "mainForm" of class MainForm gives "mainForm.MainForm.Settings".
		/// </summary>
		private string MakeFileName()
		{
			return m_Form.Name + "." + m_Form.GetType().Name + ".Settings";
		}
		// Required designer variable.
		private System.ComponentModel.Container components = null;

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}

	/// <summary>
	/// Put one per property path on a form class. Attributes on base form classes are found too,
	/// since GetAttributes asks for inherited ones.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple=true)]
	public class FormSettingAttribute : Attribute
	{
		internal readonly string Property;
		public FormSettingAttribute(string property)
		{
			Property = property;
		}
	}
}
