using System;
using System.Windows.Forms;
using Tests.MapiLib;

namespace Tests.Chrome
{
	/// <summary>A test store with the add-in started in the mail client stand-in, ended after the test.</summary>
	public abstract class HostTest : IDisposable
	{
		protected readonly TestStore store = new TestStore();
		protected readonly Form explorer;

		protected HostTest()
		{
			explorer = MailHost.Program.Start(store.Root, StartTests.ProgId);
			StartTests.Pump();
		}

		public virtual void Dispose()
		{
			MailHost.Program.Stop();
			store.Dispose();
		}
	}
}
