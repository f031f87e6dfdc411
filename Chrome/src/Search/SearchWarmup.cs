/*
 * Warms up search in the background. The constructor starts a lowest-priority background thread
 * that waits, opens a ChromeIndex, runs one search and closes it. Errors are only logged, and the
 * thread does not keep the process alive.
 */
using Rennonor.Diagnostics;
using Chrome.Indexing;
using Chrome.Configuration;
using System.Threading;
using System;

namespace Chrome.Search {
    public class SearchWarmup {
        private Options options;
        public int waitTime = 10;

        public SearchWarmup(Options options) {
            this.options = options;
            Thread thread = new Thread(new ThreadStart(SearchWarmupThread));
            thread.Name = this.GetType().Name;
            thread.IsBackground = true;
            thread.Priority = ThreadPriority.Lowest;
            thread.Start();
        }

        private void SearchWarmupThread() {
            try {
                // waitTime is in seconds, so the default of 10 gives a delay of 10,000 ms.
                Thread.Sleep(waitTime * 1000);
                ChromeIndex index = new ChromeIndex(options);
                try {
                    index.Search("mail");
                } finally {
                    index.CloseSearch();
                }
                index = null;
                options = null;
                Log.Debug("Search warmup completed");
            } catch (Exception e) {
                Log.Debug("SearchWarmup Thread: Exception: {0}", e.Message);
            }
        }
    }
}
