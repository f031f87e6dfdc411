namespace Rennonor.Win32 {
	using System;

	/// <summary>ActivityEventArgs EventArgs</summary>
	public class ActivityEventArgs : EventArgs {
		/// <summary>Time of the event</summary>
		public DateTime SignalTime;

		/// <summary>Initializes a new instance of the <see cref="ActivityEventArgs" /> class.</summary>
		/// <include file='CodeDoc/ActivityEventArgs.xml' path='//Constructor[@name="Constructor"]'/>
		public ActivityEventArgs (DateTime signaltime) => SignalTime = signaltime;
	}
}
