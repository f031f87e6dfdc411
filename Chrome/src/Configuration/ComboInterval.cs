/*
 * Pairs a display text with a time span, but ToString returns the formatted Interval and ignores
 * Text.
 */
using System;

using Rennonor.Forms;

#pragma warning disable 1591

namespace Chrome.Configuration {		
	struct ComboInterval {
		public string Text;
		public TimeSpan Interval;

		public ComboInterval(string text, TimeSpan interval) {
			this.Text = text;
			this.Interval = interval;
		}

		public override string ToString() {
			return TimeFormatter.Format(Interval);
		}

	}
}

#pragma warning restore 1591
