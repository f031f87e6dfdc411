using System;
using Rennonor.Diagnostics;

namespace Chrome.UI
{
	/// <summary>
	/// A button that traces clicks
	/// </summary>
	public class ChromeButton: JalveTix.AddIns.CommandBarButton
	{

		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		public ChromeButton()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="caption"></param>
		public ChromeButton(string caption): base(caption)
		{
		}

		#endregion

		#region event handlers

		/// <summary>
		/// trace the activation
		/// </summary>
		protected override void OnClick()
		{
			// The log line is written before the action runs, so a click is traced even when the
			// action then fails.
			Log.Info("clicked '{0}' button", this.ToString());
			try
			{
				// Any exception from the click action is shown in a dialog instead of escaping the
				// handler.
				base.OnClick();
			}
			catch (Exception ex)
			{
				Support.BugBox.Show(ex);
			}
		}

		#endregion
	}

}
