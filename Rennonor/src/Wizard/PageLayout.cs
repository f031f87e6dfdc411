namespace Rennonor.Wizard
{
	/// <summary>
	/// Stores the layout of the wizard step.
	/// </summary>
	public enum PageLayout
	{
		/// <summary>
		/// The numeric values are explicit, so reordering members does not change stored values.
		/// </summary>
		InteriorPage	= 0,
		ExteriorPage	= 1,
		None			= 2
	}
}
