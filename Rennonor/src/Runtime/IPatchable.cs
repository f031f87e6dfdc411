/*
 * Declares two hook methods whose names match those PatchManager invokes by reflection.
 */
namespace Rennonor.Runtime
{
	public abstract class IPatchable
	{
		public abstract void BeforePatchStarted();
		public abstract void AfterPatchStarted();
	}
}
