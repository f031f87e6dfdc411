/*
 * Provides a white wizard step with exterior page layout whose description label follows the
 * Description property through the DescriptionChanged event.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Rennonor.Wizard;

namespace Rennonor.Wizard 
{
	/// <summary>
	/// Base class for an "exterior" wizard step.
	/// </summary>
	public class BaseExteriorStep : BaseStep 
	{
		/// <summary>
		/// InitializeComponent never assigns this, so it stays null and Dispose's check skips it.
		/// </summary>
		private IContainer components = null;
		private Label labelDescription = new Label();

		#region Constructor
		
		public BaseExteriorStep()
		{
			InitializeComponent();
			DescriptionChanged += delegate { labelDescription.Text = Description; };
		}

		#endregion

		#region Clean Up

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Designer generated code

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.labelDescription.BackColor = Color.White;
			this.labelDescription.Size = new Size(308, 48);
			this.BackColor = Color.White;
			this.Controls.AddRange(new Control[] {
				this.labelDescription});
			this.Name = "BaseExteriorStep";
			this.PageLayout = PageLayout.ExteriorPage;
			this.Size = new Size(324, 313);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
