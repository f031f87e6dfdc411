namespace Chrome
{
	/// <summary>
	/// The add-in, as the host's shim creates it. Not yet joined: it comes with the start of the
	/// add-in (see README).
	/// </summary>
	public class AddIn
	{
	}
}
