namespace Rennonor.Wizard
{
	using System;

	public delegate void ShowStepEventHandler(object sender, ShowStepEventArgs e);

	/// <summary>
	/// Passed to a step each time the wizard shows it.
	/// </summary>
	public class ShowStepEventArgs : EventArgs
	{
	}
}
