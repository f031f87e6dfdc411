using System;
using System.Collections;
using System.Reflection;
using System.EnterpriseServices.Internal;
using System.EnterpriseServices;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace RemoveBar 
{
	class RemoveBarClass 
	{
		[ STAThread ]
		static int Main(string[] args) 
		{
			// With no arguments nothing is done and -1 is returned. Otherwise the result is always
			// 0, because errors are only written to the console.
			if ( args.Length < 1 )
				return -1;

			bool cleanupconfig = false;
			bool remove_bar = false;
			bool register_gac = false;
			bool gacregister = false;

			int i = 0;
			// Options are read until the first argument not starting with '/'. That argument is
			// the toolbar name RemoveBar gets, so the name must follow all switches.
			while ( i < args.Length && args[i][0] == '/' )
			{
				if ( args[i] == "/W" )
					cleanupconfig = true;
				if ( args[i] == "/R" ) 
					remove_bar = true;
				// /G and /U share register_gac, so when both are given the later switch decides
				// between install and uninstall.
				if ( args[i] == "/G" )
				{
					register_gac = true;
					gacregister = true;
				}
				if ( args[i] == "/U" )
				{
					register_gac = true;
					gacregister = false;
				}
				++i;
			}

			// Steps run in a fixed order: toolbar removal, then settings cleanup, then library
			// cache work. The switch order does not change this.
			if ( remove_bar && i < args.Length )
				RemoveBar(args[i]);
			else if ( remove_bar )
				Console.WriteLine( "/R needs the name of the toolbar to remove" );

			if ( cleanupconfig )
				CleanupConfig();

			if ( register_gac )
				RegisterGACAssemblies( gacregister );

			return 0;
		}

		static private void DeleteChromeDirectory(string dir)
        {
            try
            {
                string logdir = Path.Combine(dir, "Log Files");
                string indexdir = Path.Combine(dir, "Index");

                Console.WriteLine("wiping dir: " + dir);

                // Index and Log Files are removed with their contents, each where it exists. The
                // data folder itself goes only if nothing else is left in it.
                if (Directory.Exists(indexdir))
                    Directory.Delete(indexdir, true);
                if (Directory.Exists(logdir))
                    Directory.Delete(logdir, true);
                Directory.Delete(dir, false);
            }
            catch (System.IO.IOException e)
            {
                // Directory is not empty, that's okay.
            }
            catch (Exception e)
            {
                Console.WriteLine("Failure erasing data directory: {0} {1}", dir, e.ToString());
            }
        }

		static private void CleanupConfig()
		{
            // Load all chrome configuration files,
            // determine the data directory, and wipe it if possible. 
            // If it's not possible, don't worry
            try 
            {
                Chrome.AddInInfo info = new Chrome.AddInInfo();
                string configPath = info.LocalAppDataDirectory;
                string[] configFiles = Directory.GetFiles(configPath, "Options.*");
                foreach(string configFile in configFiles)
                {
                    // The settings file is deleted only after its data folder was tried. A failure
                    // with one file leaves the remaining files to be wiped.
                    try
                    {
                        Chrome.Configuration.Options options = Chrome.Configuration.Options.Load(configFile, info);
                        DeleteChromeDirectory(options.DataDirectory);
                        File.Delete(configFile);
                    }
                    catch
                    {
                        Console.WriteLine("Could not wipe the data directory of " + configFile);
                    }
                }
                
            }
            catch 
            {
                Console.WriteLine("Could not find data directory to wipe");
            }
		}

		static private void RemoveBar( string name )
		{
			Microsoft.Office.Interop.Outlook.Application app  = null;
			Microsoft.Office.Interop.Outlook.NameSpace   ns   = null;
			Microsoft.Office.Interop.Outlook.Explorers explorers = null;
			Microsoft.Office.Interop.Outlook.MAPIFolder folder = null;
			Microsoft.Office.Interop.Outlook.Explorer explorer = null;
			Microsoft.Office.Core.CommandBars  bars   = null;

			try 
			{ 

				//get outlook interfaces
				app = new Microsoft.Office.Interop.Outlook.ApplicationClass();
				ns = app.GetNamespace("MAPI");
				ns.Logon("", "", true, true);
		
				//get current open outlook window
				explorers = app.Explorers;
			
				ArrayList barsToRemove = new ArrayList();

				// show a folder, if necessary, so we can manipulate the commandbars collection
				if ( explorers.Count == 0 )
				{
					folder = ns.GetDefaultFolder( Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderInbox );
					folder.Display();
				}

				// wait for the window to open so we can get the commandbars collection, a minute at most
				DateTime giveUp = DateTime.Now.AddMinutes( 1 );
				while ( explorers.Count == 0 )
				{
					if ( DateTime.Now > giveUp )
						throw new TimeoutException( "no explorer window opened" );
					Console.WriteLine( "waiting..." );
					// Pumping messages lets the new window arrive while the loop spins.
					Application.DoEvents();	// constant tight loops like this cause problems
				};

				for ( int i = 1; i <= explorers.Count ; i++ ) // combar collections are 1 based
				{
					explorer = explorers[i];
					bars = explorer.CommandBars;

					// get all the commandbars for this explorer
					foreach( Microsoft.Office.Core.CommandBar bar in bars )
					{
						if ( String.Compare( bar.Name, name, true /* case insensitive */ ) == 0 ) 
						{
							barsToRemove.Add( bar );
						}
						else
						{
							// release the commandbar
							CleanObject( bar );
						}
					}

					// release the unneeded objects
					CleanObject( explorer );
					explorer = null;

					CleanObject( bars );
					bars = null;
				}

				// remove the collected commandbars
				foreach(Microsoft.Office.Core.CommandBar bar in barsToRemove )
				{
					bar.Delete();

					// release as we go
					CleanObject( bar );
				}

				barsToRemove.Clear();
				barsToRemove = null;

				// close an Outlook window - been having problems with
				// re-opening the Outlook UI after releasing everything
				// so I decided to close Outlook, this way it will be re-opened
				// when starting up next time
				explorer = app.ActiveExplorer();
				explorer.Close();
				CleanObject( explorer );
				explorer = null;
    
			}
			catch (	Exception exc )
			{
				Console.WriteLine( "RemoveBar Exception " + exc.ToString() );
			}
			finally
			{
				// Everything still held is released here even after an exception. The session logs
				// off before ns is released, and Outlook quits before app is released.
				if ( folder != null )
				{
					CleanObject( folder );
					folder = null;
				}

				if ( explorer != null )
				{
					CleanObject( explorer );
					explorer = null;
				}

				if ( bars != null )
				{
					CleanObject( bars );
					bars = null;
				}

				if ( explorers != null )
				{
					CleanObject( explorers );
					explorers = null;
				}

				// release the API interfaces
				if ( ns != null )
				{
					ns.Logoff();

					CleanObject( ns );
					ns = null;
				}

				if ( app != null )
				{
					app.Quit();

					CleanObject( app );
					app = null;
				}

				// Collecting lets any runtime wrappers that were never released explicitly let go
				// of their COM references.
				System.GC.Collect();
			}
		}

		static private void RegisterGACAssemblies( bool GACregister )
		{
			// errors are written to the console
			try
			{
				string[] assemblies = new string[] 
					{"Microsoft.Office.Interop.Outlook.dll",
 					 "Office.dll",
					 "Extensibility.dll",
					 "LookoutAddIn.dll"};

                Publish publish = new Publish();

                foreach (string assemblyName in assemblies)
                {
                    // The extension is cut to get the simple name, for example "Office.dll" gives
                    // "Office".
                    string assembly = assemblyName.Substring(0, assemblyName.LastIndexOf('.'));
                    if (GACregister)
                    {
                        try
                        {
                            publish.GacInstall(assemblyName);
                        }
                        catch (Exception installException)
                        {
                            Console.WriteLine("Could not install {0} into GAC: {1}", assemblyName, installException.Message);
                        }

                        // Need to find the version as opposed to what it was specified as to install.
                        try
                        {
                            System.Reflection.Assembly gacFoundAssembly = System.Reflection.Assembly.LoadWithPartialName(assembly);
                            publish.RegisterAssembly(gacFoundAssembly.Location);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Could not register {0}: {1}", assembly, e.Message);
                        }
                    }
                    else
                    {
                        try
                        {
                            System.Reflection.Assembly gacFoundAssembly = System.Reflection.Assembly.LoadWithPartialName(assembly);
                            publish.UnRegisterAssembly(gacFoundAssembly.Location);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Could not unregister assembly {0}: {1}", assemblyName, e.Message);
                        }
                        try
                        {
                            publish.GacRemove(assemblyName);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Could not remove {0} from GAC: {1}", assemblyName, e.Message);
                        }
                    }
                }
			}
			catch
			{
			}
		}

		static private void CleanObject( object obj )
		{
			// ReleaseComObject returns the remaining count for this wrapper. Above zero means
			// other references still keep the COM object alive.
			int count = Marshal.IsComObject( obj ) ? Marshal.ReleaseComObject( obj ) : 0;

			if ( count > 0 ) 
				Console.WriteLine( "warning - non zero ref count to obj!" );
		}
	}
}
