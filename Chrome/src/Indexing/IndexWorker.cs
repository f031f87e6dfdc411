using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading ;
using System.Windows.Forms ;
using System.Xml.Serialization;
using Chrome.Configuration;

using Lucene.Net.Index ;
using Lucene.Net.Documents;   // Otherwise Lucene.Net.Documents.Document would collide with Rennonor.Documents.Document

using Rennonor;
using Rennonor.Diagnostics ;
using Rennonor.Exceptions ;
using JalveTix.MAPI ;
using Rennonor.Forms ;
using Rennonor.Timers;
using Rennonor.Xml;
using Rennonor.Collections;
using TimeFormatter = Rennonor.Timers.TimeFormatter;

namespace Chrome.Indexing
{
    /// <summary>
    /// Encapsulates the indexing task.  Use Start(), Stop(), and Wait() to
    /// control the thread.
    /// </summary>
    internal class IndexWorker 
    {
		/// <summary>
		/// After this many items in a row fail to index, the rest of the folder is skipped and its
		/// high-water mark is left unchanged.
		/// </summary>
		const int   DefaultMaxConsecutiveFailures = 25;
        const string keyfield = "_key";
		/// <summary>
		/// Stays null in synchronous mode, so IsStopped is then always true.
		/// </summary>
		Thread	thread = null ;		// Thread to do background work, or null to not use a thread
		bool	stoprequest = false ;
		
		IIndexerWindow	form;
		bool		async;

		/// <summary>
		/// Options are copied so settings changed while indexing runs do not affect this run. The
		/// idle timer starts here so idle time is already measured by the first PauseUntilIdle.
		/// </summary>
		public IndexWorker(IIndexerWindow form, Options options, bool rebuild)
		{
			indexDirectory = options.DataPath("Index");
			this.options = options.Copy();
			this.form = form;
			this.rebuild = rebuild;
			idleTimer = new IdleTimer();
			idleTimer.IdleInterval = options.IdleInterval ;
			idleTimer.Start();
			minIdleTimeToRun = options.IdleInterval;
		}

		/// <summary>
		/// Start (synchronously or asynchronously)
		/// </summary>
		public void Start(bool async)
		{
			// Does nothing while a stop is pending or a thread is still alive. Only Wait clears
			// stoprequest, so after Stop, Wait must be called before Start can run again.
			if (!stoprequest && IsStopped) {
				this.async = async ;
				if (async) {
					ThreadStart start = new ThreadStart(IndexStart);
					thread = new Thread(start);
					thread.Name = GetType().Name;
					// A foreground thread keeps the process alive until the finally block in
					// IndexStart has closed the index.
					thread.IsBackground = false;
					thread.Priority = ThreadPriority.Lowest;
					thread.Start();
				} else {
					IndexStart();
				}
			}
		}	
		
		/// <summary>
		/// Ask the thread to terminate, but don't wait for it.
		/// </summary>
		public void Stop() { stoprequest = true ; }
		

		/// <summary>
		/// Has the thread been stopped?
		/// </summary>
		public bool IsStopped {
			get { return (thread == null || !thread.IsAlive); }
		}

		/// <summary>
		/// Wait for the thread to die
		/// </summary>
		public void Wait()
		{
			// Waiting gives the thread a chance to come to a
			// complete stop.  
			if (thread != null) {
				if (thread.IsAlive) {
					// Joins in 25 ms slices and pumps window messages in between, so the form
					// stays responsive while the worker finishes. The thread reference and stop
					// flag are cleared only once the thread has ended.
					bool joined = false ;		// no timeout
					DateTime start = DateTime.Now ;
					DateTime now = start ;
					while (!joined && (now - start).Seconds < 5) {
						// Allow others to run through DoEvents
						// each one waiting for 25 milliseconds.
						TimeSpan  wait = new TimeSpan(0, 0, 0, 0, 25);
						if (thread.Join(wait)) {
							joined = true;
							thread = null ;
							stoprequest = false ;
						} else {
							Application.DoEvents();
						}
						now = DateTime.Now ;
					}
				} else {
					thread = null ;
					stoprequest = false ;
				}
			}
		}


		/// <summary>
		/// Notify interested parties that we are done.
		/// </summary>
		public class FinishedEventArgs : EventArgs {
			public Exception  Exception;
			public int		  TotalErrors;
			public int		  TotalWarnings;
			public FinishedEventArgs(Exception e, int errors, int warnings) {
				Exception = e;
				TotalErrors   = errors ;
				TotalWarnings = warnings ;
			}
			public override string ToString() {
				string s = string.Format("FinishedEventArgs errors={0}, warnings={1}", TotalErrors, TotalWarnings);
				if (Exception != null)
					s = s + ", exception= " + Exception.ToString();
				return s;
			}
		}

		public delegate void FinishedEventHandler(object sender, FinishedEventArgs e);

		/// <summary>
		/// Add and remove are synchronized because handlers may be attached from the UI thread
		/// while the worker is running.
		/// </summary>
		private FinishedEventHandler finished ;
		public event FinishedEventHandler Finished {
			[MethodImpl (MethodImplOptions.Synchronized)]  
			add {
				finished += value ;
			}

			[MethodImpl (MethodImplOptions.Synchronized)]  
			remove {
				finished -= value ;
			}
		}

		/// <summary>
		/// In async mode this runs on the worker thread, so handlers must marshal any UI work
		/// themselves.
		/// </summary>
		protected void OnFinished(FinishedEventArgs e) {
			FinishedEventHandler handler = finished;
			if (handler != null)
				handler(this, e);
		}


		string	progress_base;
		int		total_collections;
		int		total_collectionItems; 
		int		global_progressCollectionItems;
		int		current_collection;
		int		global_added;
		int		global_errors;
		int		global_warnings;

		/// <summary>
		/// Thread body. The order is erase if rebuilding, open, load the high-water marks, count,
		/// index each collection, then always optimize and close in finally.
		/// </summary>
		void IndexStart() {
			string message  = null ;
			Exception ex = null;
			
			try {
				Log.Debug("Index Starting");
				
				this.timeEst = new TimeEstimator() ;
				this.index = new ChromeIndex(options);
				if (this.rebuild) {
					form.safe_labelProgress_Text = "Erasing... ";
					try {
						PauseUntilIdle();
						Log.Debug("Erasing old index");
						index.EraseIndex();
					} catch(IOException e) {
						// it's not fatal if this goes funny
						Log.Error("Could not delete index: " + e.Message);
					}
				}

				index.OpenIndex() ;
	
				// Load the high water mark table
				this.hwtable = (HighWaterTable)FastXmlSerializer.Load(HighWaterFile, typeof(HighWaterTable), DeserializeErrorStrategy.UseDefault);
				
				// Start subprogress bar, because counting 
				// requires opening each collection...
				form.safe_labelProgress_Text = "counting folders... ";
				// The bars stay indeterminate while counting, because counting opens every
				// collection. Real totals are set once they are known.
				form.safe_StartProgressBars(Int32.MaxValue, true);
				form.safe_StartSubProgressBar(Int32.MaxValue, true);
				total_collections = CountCollections(out total_collectionItems);
				form.safe_StartProgressBars(total_collectionItems, false);
				form.safe_StartSubProgressBar(Int32.MaxValue, true);
				// Update the label
				form.safe_labelProgress_Text = "counting folders... " + total_collections.ToString("###,##0") + " found";
				
				timeEst.Start(total_collectionItems);

				current_collection = 0;
				global_progressCollectionItems = 0;
				global_added = 0;
				global_errors = 0;
				global_warnings = 0;
				// The stop check sits at the top of each iteration, so a running collection is
				// finished or interrupted inside Index rather than here.
				foreach (DocCollection dc in options.Collections) 
				{
					if (stoprequest) {
						break;
					}
					Index(dc);
				}
				// A stopped run has not indexed everything.
				if (!stoprequest)
					index.IndexCompleted(this.rebuild);
			}
			catch(NetworkException ne) {
				message = "The network is currently down.  Try indexing when the network is back up.";
				ex = ne;
			}
			catch(OperationAbortedException oae) {
				message = "Network operation aborted.  Try indexing later..";
				ex = oae ;
			}
			catch (Exception e) {
				Log.Error("Caught exception and halted indexing.  Error was " + e.ToString());
				message = "Halted: " + e.Message;
				global_errors ++;
				ex = e;
			}
			finally {
				if (message != null)
					OutputText(message);
                                 
				// This step could take a while for large collections, and once
				// it starts there's no good way to stop it, so just update the label
				OutputText("Optimizing Index...");
				form.safe_labelProgress_Text = "Optimizing... (this might take a minute)";
				form.safe_labelDocument_Text = "";
				form.safe_labelPerformance_Text = "";
				form.safe_StartSubProgressBar(Int32.MaxValue, true);
				Log.Debug("Closing index");
				int docs = index == null ? 0 : index.CloseIndex(!stoprequest);
				Log.Debug("Index closed");
				// Close it all up..
				form.safe_labelProgress_Text = "Finished";
				double timeTaken  = timeEst.TimeTaken().TotalSeconds;
				string finished = string.Format("Finished: {0:###,###,##0} new in {1:###,##0.0} seconds (rate = {2:###,##0.0}/second), {3:###,###,##0} total documents in index",
					global_added, timeTaken, timeTaken > 0D ? global_added / timeTaken : 0D, docs);
				OutputText(finished);
				Log.Debug(finished);

				if (options.AutomaticIndex)
					OutputText("Automatic indexing is enabled.  Next index will start within " +
								TimeFormatter.Format(options.UpdateInterval) + ".");
				else
					OutputText("Indexing is set to manual.  Press \"Start\" when you need to index again.") ;


				// Notify finished
				OnFinished(new FinishedEventArgs(ex, global_errors, global_warnings));
			}
            Log.Info("IndexerWorker thread now terminating.");
		}

		/// <summary>
		/// Walks the collection tree in the same order as CountCollection, so the "folder n of m"
		/// numbering lines up. A disabled folder skips itself and its implicit children, but its
		/// explicit children are still visited.
		/// </summary>
		void Index(DocCollection dc) 
		{
			if (stoprequest)
				return ;

			if (dc.Enabled) {
				try {
					PauseUntilIdle();

					DoIndex(dc);
				} catch(NetworkException ne) {
					Log.Debug("NetworkException error while indexing folder: " + dc.Name);
					Log.Debug("Exception was: " + ne.Message);
					throw ;
				} catch(OperationAbortedException oae) {
					string oaes = string.Format("Stopped indexing folder {0} - Operation aborted", dc.Name);
					Info(oaes);
					Log.Debug(oaes);
					Log.Debug(oae.ToString());
				} catch(FsCollectionException cce) {
					string cces = string.Format("Could not read filesystem folder {0} - {1}", dc.Name, cce.Message);
					Error(cces);
					Log.Debug(cces);
				} catch(DirectoryNotFoundException cce) {
					string cces = string.Format("Could not index folder {0} - {1}", dc.Name, cce.Message);
					Info(cces);
					Log.Debug(cces);
				} catch(UnauthorizedAccessException cce) {
					string cces = string.Format("Could not index folder {0} - Access Denied", dc.Name);
					Info(cces);
					Log.Debug("{0}: {1}", cces, cce.Message);
				} catch(Rennonor.Exceptions.SecurityException cce) {
					string cces = string.Format("Could not index folder {0} - Access denied", dc.Name);
					Info(cces);
					Log.Debug("{0}: {1}", cces, cce.Message);
				} catch(Rennonor.Exceptions.StoreException cce) {
					string cces = string.Format("Could not index folder {0} - {1}", dc.Name, cce.Message);
					Info(cces);
					Log.Debug("{0}: {1}", cces, cce.ToString());
				} catch (JalveTix.MAPI.MAPIListException mle) {
					string mles = string.Format("Folder {0} - {1}.  Skipping folder.", dc.Name, mle.Message);
					Error(mles);
					Log.Debug("MAPIListException: {0}", mles);
				} catch (Exception e) {
					Log.Error("Error indexing folder {0}: {1}", dc.Name, e.Message);
					throw ;
				}

				// Bump the total progress bar (if the estimated count was wrong, things'll get corrected later)
				if (dc.EstimatedCount > 0) {
					global_progressCollectionItems += dc.EstimatedCount;
					form.safe_IncrementProgress(-1, global_progressCollectionItems);
				}

				PauseUntilIdle();
				
				// Recurse for each opted-in, not-missing sub-folder
				foreach(DocCollection child in dc.ImplicitChildren) {
					Index(child);
				}
			}

			// Recurse for each "included folder"
			foreach(DocCollection child in dc.ExplicitChildren) {
				Index(child);
			}
		}
		
		const int  MillisecIdleCheckInterval = 1000;
        void PauseUntilIdle()
		{
			bool annoyedUser = false ;
			// Polls once a second. The loop ends on a stop request, when the indexer window is
			// shown normally, or once the machine has been idle for at least the configured
			// interval.
			while (!stoprequest && !IsInteractiveMode && idleTimer.Idle < this.minIdleTimeToRun) {
				if (!annoyedUser) {
					OutputText("Indexing paused until system is idle");
					annoyedUser = true;
				}
				Thread.Sleep(new TimeSpan(0, 0, 0, 0, MillisecIdleCheckInterval)) ;
			}
			if (annoyedUser) 
                if (IsInteractiveMode)
				    OutputText("Indexer window opened - resuming indexing.");
			    else
				    OutputText("System is now idle - resuming indexing");
		}


		bool IsInteractiveMode {
			get { return form.safe_indexerWindowState == IndexerWindowState.Normal; }
		}
		        
        /// <summary>
        /// Indexes one folder. A high-water mark of DateTime.MinValue means there is no prior
        /// record, so the folder's documents are deleted and it is fully rebuilt. Otherwise only
        /// items newer than the mark are fed through the filter.
        /// </summary>
        void DoIndex(DocCollection dc) {
			if (stoprequest)
				return ;

			form.safe_StartSubProgressBar(Int32.MaxValue, true);

			current_collection ++ ;
            if (!dc.IsAvailable) {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("Folder {0} is currently unavailable: {1}.  Skipping folder.",
					dc.Name, dc.Reason);
                this.Info(sb.ToString());
            } else {
				DateTime hw  = this.hwtable[dc.Key];
				// Taken before enumeration starts, so items changed during this run are picked up
				// again next time.
				DateTime tstamp = DateTime.UtcNow ;
				bool touched = false ;
				bool reset = (hw == DateTime.MinValue) ;
                this.progress_base = (reset ? "Rebuilding " : "Updating ") + 
                                dc.Name + 
                                string.Format(" (folder {0} of {1}) ", current_collection, total_collections) +
                                (reset ? "" : "[since " + hw.ToLocalTime().ToString() + "] ");
                form.safe_labelProgress_Text = this.progress_base;
				OutputText((reset ? "Rebuilding " : "Updating ") + " folder " + dc.Name) ;

				// Stays -1 for incremental updates, which turns off the per-item progress and ETA
				// display below.
				int estimatedItems  = -1;
				int progressItems = 0;

				// In the worst case, we need to
				// rebuild the collection.  Start
				// by removing everything that previously
				// existed in the index under this key.
				if (reset) {
					estimatedItems  = dc.Count;
					this.RemoveCollection(dc);
					touched = true;
					dc.SetFilter(DateTime.MinValue);
				} else
					dc.SetFilter(hw);

                int consecutiveFailures = 0;

				// A progress bar that doesn't show any progress isn't much fun,
				// so only try to show the interesting ones.  If estimatedItems
				// is negative, then we are doing an incremental update, which
				// make the progress bar less informative.
				if (reset)      
					form.safe_StartSubProgressBar(estimatedItems, false) ;

                StringBuilder sb;
                string message ;
				string skipRest ;
				Term term;
                int processed;
				double pct;
				string pcts;
				double rate;
				string msg;
                try {
					PauseUntilIdle();
					
					// Add each document to the index
					foreach (DocumentEx o in dc) {
                        try {
							PauseUntilIdle();
							o.PrepDocument();                     
							// Reached only when preparation succeeded, so only an unbroken run of
							// failures triggers the skip.
							consecutiveFailures = 0;
							if (options.SlowIndexer > 0) 
								System.Threading.Thread.Sleep(options.SlowIndexer);

                            o.Add_I(keyfield, dc.Key);       // The collection key
                            o.Add_I("docid", o.id);            // The document's key
						} catch(NetworkException ne) {
							Log.Debug("Caught network error indexing " + dc.Name);
							throw ne;
						} catch(OperationAbortedException oae) {
							Log.Debug("Caught operation aborted exception");
							throw oae;
						} catch(Exception cce) {
                            consecutiveFailures ++;
                            sb = new StringBuilder();
							message = "";
							try {
								message = o.GetString("subject");
							} catch {
								message = "Unknown Message";
							}
                            sb.AppendFormat("Could not index \"{0}\" in folder {1} ({2}).  Skipping item.",
								message, dc.Name, cce.Message);

							Warning(sb.ToString());
							Log.Debug("Caught exception while processing message \""                +
							           message	+ "\""  + cce.ToString());
                            if (consecutiveFailures >= DefaultMaxConsecutiveFailures) {
                                skipRest = string.Format("Exceeded {0} indexing failures.  Skipping remainder of folder.",
									DefaultMaxConsecutiveFailures);
                                this.Warning(skipRest);
                                // Returning here skips saving the high-water mark, so the folder
                                // is retried from the old mark next run.
                                return;
                            }
                            continue;
                        }

                        // Display something while we are busy (this will be updated about once a second with MAPI)
						form.safe_labelDocument_Text = o.GetString("subject");

						// We could store the document's primary key in the index document itself,
						// and search for it and delete that way, but Lucene actually does this
						// internally anyway, so we'll just teach it how to do the delete manually
						// instead.
						term = new Term("docid", o.id);
						// Deleting by docid before adding means a changed item replaces its old
						// entry instead of duplicating it.
						this.index.DelDocument(term);

						// Add the document
						index.AddDocument(o);            // Documentex is a subclass of Lucene Document
						progressItems ++;
						global_added ++;
						touched = true;


						// Display progress, speed, and eta
						processed = global_progressCollectionItems;
						if (estimatedItems > 0) {
							// Caps this folder's share at its estimate, so an undercount cannot
							// push past the next folder's start. With an estimate of 100 and 130
							// items, only 100 are added.
							if (progressItems > dc.EstimatedCount) 
								processed += dc.EstimatedCount;
							else
								processed += progressItems;
							form.safe_IncrementProgress(progressItems, processed);
							// For example, 250 processed of 1,000 total shows "25% Indexed".
							pct = Math.Floor(100.0 * processed / total_collectionItems);
							pcts = pct.ToString("##0") + "%" ;
							form.safe_form_Text = pcts + " Indexed";
						}
						rate = timeEst.Rate(global_added);
						if (rate > 0D) {
							form.safe_labelPerformance_Text = "Indexing " + rate.ToString("###,##0.0") + "/second";
							if (estimatedItems > 0)
								form.safe_labelProgress_Text = progress_base + " - " + timeEst.Progress(processed) + " remaining";
						} else {
							form.safe_labelPerformance_Text = "";
						}

                        // An interrupted folder keeps its old mark, so the next run covers it
                        // again.
                        if (this.stoprequest) {
							touched = false ;
                            break;
                        }

						// In synchronous mode this loop runs on the UI thread, so messages are
						// pumped after each document.
						if (!this.async)
							Application.DoEvents() ;
                    }
			    } catch(MAPITableChangedException) {
					msg = string.Format("Folder {0} - Folder contents changed while indexing.  Will restart during next index.", 
						dc.Name);
					Log.Debug(msg);
					Info(msg);
					touched = false;
				} 
				
				// The mark moves only if at least one document was added. An interrupted or empty
				// pass leaves it unchanged.
				if (touched && progressItems > 0) {
					// Track the last modified time within the index (so
					// we can do incremental updates)
					this.hwtable[dc.Key] = tstamp;
					
					// Save the table when we save the index 
					FastXmlSerializer.Save(this.HighWaterFile, this.hwtable);
				}
            }
		}

        private void RemoveCollection(DocCollection dc) {
            // Unfortunately, we can't just remove stuff with a given history, because the HW mark
            // might have changed, and we don't know what it has changed to, because the collection
            // may not have completed.  So instead, we just delete everything in the collection.
            Term t = new Term(keyfield, dc.Key) ;
            index.DelDocument(t);
        }

        /// <summary>
        /// Returns the number of enabled folders. The out value sums their positive estimated item
        /// counts, which become the overall progress-bar total.
        /// </summary>
        int CountCollections(out int items) {
            int count = 0;
            items = 0;
            int i ;
            foreach (DocCollection dc in options.Collections) {
                count += CountCollection(dc, out i);
                items += i ;
            }
            return count;
        }

        int CountCollection(DocCollection dc, out int items) {
            items = 0 ;
            if (stoprequest)
                return 0 ;

            form.safe_labelProgress_Text = "Counting " + dc.Name;
            
            // Increment the count for the current collection (only if it's enabled)
            int count = 0;
            int i ;
            if (dc.Enabled) {
                count ++;
                i = dc.EstimatedCount ;
                if (i > 0)
                    items += i ;
                // Recurse for each opted-in, not-missing sub-folder
                foreach(DocCollection child in dc.ImplicitChildren) {
                    count += CountCollection(child, out i);
                    items += i ;
                }
            }

            // Recurse for each "included folder"
            int j ;
            foreach(DocCollection child in dc.ExplicitChildren) {
                count += CountCollection(child, out j);
                items += j ;
            }

            return count;
        }

		private void Error(string message) {
			global_errors ++;
			OutputText("Error: " + message);
			// The label turns red and the details pane opens, so errors are visible even when
			// indexing runs hidden.
			form.safe_labelError_Text = global_errors.ToString("###,###") + (global_errors > 1 ? " errors" : " error");
			form.safe_labelError_ForeColor = System.Drawing.Color.Red ;
			form.safe_checkBoxDetails_Checked = true ;
			form.safe_Show() ;
		}
		
		private void Warning(string message) {
			global_warnings ++;
			OutputText("Warning: " + message);
			// A warning never replaces an error count already shown in red.
			if (form.safe_labelError_ForeColor != System.Drawing.Color.Red) {
				form.safe_labelError_Text = global_warnings.ToString("###,###") + (global_warnings > 1 ? " warnings" : " warning");
				form.safe_labelError_ForeColor = System.Drawing.Color.DarkOrange ;
			}
			form.safe_Show() ;
		}

		private void Info(string message) {
			OutputText("Info: " + message);
		}
		

		void OutputText(string message) {
			// Rewrites the whole log text each time, with each line stamped with the local time.
			form.safe_textBoxInfo_Text = form.safe_textBoxInfo_Text + "[" + DateTime.Now + "] " + message + System.Environment.NewLine ;
		}


		HighWaterTable hwtable;
		string indexDirectory;
		Options options;
		TimeEstimator timeEst;
		bool rebuild;
		ChromeIndex index;
		IdleTimer	idleTimer;
		TimeSpan	minIdleTimeToRun;	// Only run when idle this long

		string	HighWaterFile { get { return Path.Combine(indexDirectory, "HighWater.xml"); } }
	}
}
