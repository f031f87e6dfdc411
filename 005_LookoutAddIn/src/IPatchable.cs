namespace LookoutAddIn
{
	public abstract class IPatchable
	{
		public abstract void BeforePatchStarted();
		public abstract void AfterPatchStarted();
	}
}
