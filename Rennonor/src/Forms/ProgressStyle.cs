namespace Rennonor.Forms
{
	/// <summary>
	/// How a ProgressBarEx fills: Graphical in blocks, Fluid as one smooth bar.
	/// </summary>
	public enum ProgressStyle
	{
		Graphical,
		Fluid
	}
}
