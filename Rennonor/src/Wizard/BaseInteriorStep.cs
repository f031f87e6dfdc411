using System.ComponentModel;
using System.Windows.Forms;
using Rennonor.Wizard;

namespace Rennonor.Wizard
{
	/// <summary>
	/// Base class for an "interior page" wizard step.
	/// </summary>
	public class BaseInteriorStep : BaseStep 
	{
		private IContainer components = null;

		#region Constructor
		
		/// <summary>
		/// An interior step adds nothing to BaseStep beyond its own component container.
		/// </summary>
		public BaseInteriorStep()
		{
			InitializeComponent();
		}

		#endregion

		#region Clean Up

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Releases the container created in InitializeComponent before the base class cleans
			// up.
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
			this.components = new Container();
		}

		#endregion
	}
}
