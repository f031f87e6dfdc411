/*
 * A command-line tool that removes a named command bar from Outlook and, separately, wipes data
 * directories listed in options files. Main reads leading switches, where "/R" removes the bar
 * named by the first argument after the switches and "/W" runs the directory cleanup, in that
 * order. RemoveBar drives Outlook through COM interop and releases each COM reference it takes
 * through CleanObject. CleanupConfig loads each options file and passes its data directory to
 * DeleteChromeDirectory.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;

namespace RemoveBar
{
    class RemoveBarClass
    {
        [STAThread]
        static int Main(string[] args)
        {
            // With no arguments the exit code is -1; every other path returns 0.
            if (args.Length < 1) return -1;
            bool cleanConfig = false;
            bool removeBar = false;
            int i = 0;
            // Switch parsing stops at the first argument not starting with '/', and unknown
            // switches are ignored; for "/R /W MyBar" i ends at 2, so MyBar is the bar name.
            for (; i < args.Length && args[i][0] == '/'; i++)
            {
                if (args[i] == "/W") cleanConfig = true;
                if (args[i] == "/R") removeBar = true;
            }
            if (removeBar && i < args.Length) RemoveBar(args[i]);
            else if (removeBar) Console.WriteLine("/R needs the name of the toolbar to remove");
            if (cleanConfig) CleanupConfig();
            return 0;
        }

        /// <summary>
        /// Swallows its own failures, so the caller goes on to delete the options file even when
        /// the directory remains.
        /// </summary>
        static void DeleteChromeDirectory(string dir)
        {
            try
            {
                string index = Path.Combine(dir, "Index");
                string logs = Path.Combine(dir, "Log Files");
                Console.WriteLine("wiping dir: " + dir);
                // Index and Log Files are each removed where they exist.
                if (Directory.Exists(index)) Directory.Delete(index, true);
                if (Directory.Exists(logs)) Directory.Delete(logs, true);
                // Non-recursive, so a directory holding anything besides Index and Log Files
                // throws IOException and is left in place.
                Directory.Delete(dir, false);
            }
            catch (IOException)
            {
                // this is fine (the dir is not empty, or already gone)
            }
            catch (Exception e)
            {
                Console.WriteLine("Failure erasing data directory: {0} {1}",dir,e.ToString());
            }
        }


        static void CleanupConfig()
        {
            try
            {
                Chrome.AddInInfo info = new Chrome.AddInInfo();
                // A failure here, or in building the info object, reaches the outer catch and
                // nothing is wiped.
                string[] files = Directory.GetFiles(info.LocalAppDataDirectory, "options.*");
                foreach (string file in files)
                {
                    // A failure with one option file leaves the others to be wiped.
                    try
                    {
                        Chrome.Configuration.Options opt = Chrome.Configuration.Options.Load(file, info);
                        DeleteChromeDirectory(opt.DataDirectory);
                        // Runs only if Options.Load succeeded, because a load failure jumps to the
                        // inner catch.
                        File.Delete(file);
                    }
                    catch
                    {
                        Console.WriteLine("Could not wipe the data directory of " + file);
                    }
                }
            }
            catch
            {
                Console.WriteLine("Could not find data directory to wipe");
            }
        }

        static void RemoveBar(string name)
        {
            // Every COM reference lives in a local declared outside the try, so the finally block
            // can release whatever was acquired before a failure.
            Microsoft.Office.Interop.Outlook.Application app = null;
            Microsoft.Office.Interop.Outlook.NameSpace ns = null;
            Microsoft.Office.Interop.Outlook.Explorers explorers = null;
            Microsoft.Office.Interop.Outlook.MAPIFolder folder = null;
            Microsoft.Office.Interop.Outlook.Explorer explorer = null;
            Microsoft.Office.Core.CommandBars bars = null;
            try
            {
                app = new Microsoft.Office.Interop.Outlook.ApplicationClass();
                ns = app.GetNamespace("MAPI");
                ns.Logon("", "", true, true);
                explorers = app.Explorers;
                ArrayList barsToRemove = new ArrayList();
                // With no open explorer window there are no command bars to read, so the inbox is
                // displayed to create one.
                if (explorers.Count == 0)
                {
                    folder = ns.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderInbox);
                    folder.Display(); 
                }
                // Pumps messages until Outlook reports the new explorer; the loop has no exit
                // other than that count becoming nonzero.
                while (explorers.Count == 0)
                {
                    Console.WriteLine("waiting...");
                    System.Windows.Forms.Application.DoEvents();
                }
                // The Explorers collection is indexed from 1.
                for (int i = 1; i <= explorers.Count; i++)
                {
                    explorer = explorers[i];
                    bars = explorer.CommandBars;
                    foreach (Microsoft.Office.Core.CommandBar bar in bars)
                    {
                       // The name match ignores case; matching bars stay unreleased in the list so
                       // they can be deleted after enumeration, while the rest are released at
                       // once.
                       if (String.Compare(bar.Name,name,true) == 0)
                            barsToRemove.Add(bar);
                        else
                            CleanObject(bar);
                    }
                    CleanObject(explorer);
                    // Nulling after release keeps the finally block from releasing the same object
                    // twice.
                    explorer = null;
                    CleanObject(bars);
                    bars = null;
                }
                foreach (Microsoft.Office.Core.CommandBar bar in barsToRemove)
                {
                    bar.Delete();
                    CleanObject(bar);
                }
                barsToRemove.Clear();
                barsToRemove = null;
                // Only the active explorer is closed, which may be the one opened for the inbox.
                explorer = app.ActiveExplorer();
                explorer.Close();
                CleanObject(explorer);
                explorer = null;
            }
            catch (Exception ex)
            {
                
                Console.WriteLine("RemoveBar Exception " + ex.ToString());
            }
            finally
            {
                // Cleanup releases in roughly reverse order of acquisition, skipping anything
                // never obtained or already released in the try block.
                if (folder != null)
                {
                    CleanObject(folder);
                    folder = null;
                }
                if (explorer != null)
                {
                    CleanObject(explorer);
                    explorer = null;
                }

                if (bars != null)
                {
                    CleanObject(bars);
                    bars = null;
                }
                if (explorers != null)
                {
                    CleanObject(explorers);
                    explorers = null;
                }

                if (ns != null)
                {
                    // Logoff and Quit must be called while the reference is still valid, so they
                    // come before the release.
                    ns.Logoff();
                    CleanObject(ns);
                    ns = null;
                }
                if (app != null)
                {
                    app.Quit();
                    CleanObject(app);
                    app = null;
                }
                // Collects any runtime wrappers still unreferenced so their COM objects can be
                // freed.
                System.GC.Collect(); 
            }
        }

        private static void CleanObject(object obj)
        {
            // ReleaseComObject returns how many references the wrapper still holds, so a positive
            // value means the COM object remains alive.
            int count = Marshal.ReleaseComObject(obj);
            if (count > 0)
                Console.WriteLine("warning - non zero ref count to obj!");
        }  

    }


}
