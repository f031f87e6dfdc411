using System;
using Rennonor.Diagnostics;

namespace Chrome.UI
{
	/// <summary>
	/// A combo box that traces changes
	/// </summary>
	public class ChromeCombo: JalveTix.AddIns.CommandBarCombo
	{
		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		public ChromeCombo()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="caption"></param>
		public ChromeCombo(string caption): base(caption)
		{
		}

		#endregion
		
		#region event handlers

		/// <summary>
		/// trace the selection change
		/// </summary>
		protected override void OnChange()
		{
			// The text is logged as it stands when the change is handled, before the base handler
			// runs.
			Log.Info("clicked '{0}' text='{1}'", this.ToString(), base.Text);
			try
			{
				// Errors from the change action are caught and shown in a dialog, so they never
				// leave this handler.
				base.OnChange();
			}
			catch (Exception ex)
			{
				Support.BugBox.Show(ex);
			}
		}

		#endregion
	}
}
