using System;

namespace Rennonor.Timers {
	/// <summary>
	/// Provides estimates of time remaining for a task that is expected to take a fixed duration
	/// </summary>
	/// <remarks>
	/// <see cref="TimeEstimator"/> takes rate samples at an interval that starts at 5s and grows
	/// by 5s after each sample up to a maximum sample interval of 60s.  The remaining time estimate
	/// is only updated when it drops or rises by at least 20%, so it may remain constant for a while.
	/// </remarks>
	public class TimeEstimator {
		const int MAX_INTERVAL = 60;

		double rate;
		int max = 0;
		DateTime start_time = DateTime.Now;
		DateTime last_time = DateTime.Now;
		int last_sample = 0;
		int wait_interval = 5;
		double last_secondsRemaining;

		/// <summary>
		/// Initializes a new instance of the <see cref="TimeEstimator"/> class.
		/// </summary>
		public TimeEstimator () {
		}

		/// <summary>
		/// Initializes the estimator according to the expected task duration.
		/// </summary>
		/// <param name="max">Expected task duration</param>
		public void Start (int max) {
			this.max = max;
			last_time = start_time = DateTime.Now;
			rate = 0;
			last_sample = 0;
			wait_interval = 5;
			last_secondsRemaining = 0;
		}

		/// <summary>
		/// Computes a new Rate sample
		/// </summary>
		/// <param name="current">The amount of the task that has been completed so far</param>
		/// <returns>The computed rate</returns>
		public double Rate (int current) {
			TimeSpan interval = DateTime.Now - last_time;
			// Rate is resampled only after the current wait interval has passed. Between samples
			// the last rate is returned, so it stays 0 until the first sample.
			if (interval > TimeSpan.FromSeconds (wait_interval)) {
				int cycles = current - last_sample;
				// Example: 300 units done over 6 seconds gives a rate of 50 per second.
				rate = Convert.ToDouble (cycles) / interval.TotalSeconds;
				last_time = DateTime.Now;
				last_sample = current;
				// Sampling intervals run 5s, 10s, 15s and so on, capped at MAX_INTERVAL.
				wait_interval += 5;
				if (wait_interval > MAX_INTERVAL)
					wait_interval = MAX_INTERVAL;
			}
			return rate;
		}

		/// <summary>
		/// Computes an estimate of time to task completion
		/// </summary>
		/// <param name="current">The amount of the task completed</param>
		/// <returns>The estimated remaining time to task completion</returns>
		public String Progress (int current) {
			int remaining_cycles = max - current;
			// Going past max reports no time left rather than a negative time.
			if (remaining_cycles < 0)
				remaining_cycles = 0;
			double new_rate = Rate (current);
			// Before the first sample the rate is 0, so this returns an empty string instead of
			// dividing by zero.
			if (new_rate <= 0)
				return "";
			double secondsRemaining = Convert.ToDouble (remaining_cycles) / Rate (current);
			// The shown estimate changes when the new one is lower or at least 20% higher. With
			// 100s shown, 110s keeps 100s and 120s replaces it. Starting from 0, the first
			// estimate is always taken.
			if (secondsRemaining < last_secondsRemaining || secondsRemaining >= 1.2 * last_secondsRemaining)
				last_secondsRemaining = secondsRemaining;
			TimeSpan remaining = TimeSpan.FromSeconds (last_secondsRemaining);
			return TimeFormatter.Format (remaining);
		}

		/// <summary>
		/// Returns the total time of the completed task
		/// </summary>
		/// <returns>The time period since <see cref="Start(int)"/> was called</returns>
		public TimeSpan TimeTaken () {
			return DateTime.Now - start_time;
		}
	}
}
