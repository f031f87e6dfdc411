namespace Chrome.UI
{
	/// <summary>
	/// A menu popup
	/// </summary>
	public class ChromePopup: JalveTix.AddIns.CommandBarPopup
	{
		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		public ChromePopup()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="caption"></param>
		public ChromePopup(string caption) : base(caption)
		{
		}

		#endregion
	}
}
