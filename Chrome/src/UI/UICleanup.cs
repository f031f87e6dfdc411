using System.Runtime.CompilerServices;

namespace Chrome.UI
{
	/// <summary>
	/// Used for cleanup on forms that are modal and have a child form
	/// or dialog that should not stay open when the parent is closed.
	/// </summary>
	public class UICleanup
	{		
		private static UICleanup m_singleton = null;

		public delegate void UICleanupHandler();

		#region public properties

		public static UICleanup UICleanupObj
		{
			get
			{
				if (m_singleton == null)
				{
					m_singleton = new UICleanup();
				}

				return m_singleton;
			}
		}

		#endregion

		private UICleanupHandler m_uiCleanupHandler;

		public event UICleanupHandler Cleanup
		{
			// Adds and removes lock the instance, so concurrent subscriptions don't lose handlers.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_uiCleanupHandler += value;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_uiCleanupHandler -= value;
			}
		}

		/// <summary>
		/// Handlers run once and the list is then cleared, so each subscriber is called at most
		/// once per subscription. With no subscribers this does nothing.
		/// </summary>
		public static void DoCleanup()
		{
			if (UICleanupObj.m_uiCleanupHandler != null)
			{
				UICleanupObj.m_uiCleanupHandler();
				UICleanupObj.m_uiCleanupHandler = null;
			}
		}

		private UICleanup()
		{
		}

	}
}
