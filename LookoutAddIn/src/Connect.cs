/*
 * Works out the file path of a main DLL and keeps a file log of that search. The constructor
 * creates the log first, so later lookups can report through it. LoadAssemblyName tries a
 * development build near the add-in first, then a registry value under the current user, then the
 * same value under the local machine, and finally a fixed install path. Each step runs only when
 * the one before found nothing.
 */
using Microsoft.Win32;
using Extensibility;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;

namespace LookoutAddIn
{
	/// <summary>The object for implementing an Add-in.</summary>
	/// <seealso class='IDTExtensibility2' />
	[Guid("86E53597-10B0-4E2E-AD00-53044A23C550"), ProgId("LookoutAddIn.Connect")]
	public partial class Connect : IDTExtensibility2
	{

        IDTExtensibility2 addIn;
        ConnectLog myLog;

        /// <summary>Implements the constructor for the Add-in object. Place your initialization code within this method.</summary>
		public Connect()
		{
           
            // Construction must not fail just because logging cannot start, so every exception
            // here is swallowed.
            try
            {
                string fileName = System.IO.Path.Combine(
                    System.IO.Path.Combine(
                    Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData)
                , "Lookout Software"), "lookout.connect.log");

                // Debug messages are enabled when the variable is defined at all, whatever its
                // value.
                string debugFlag = System.Environment.GetEnvironmentVariable("LOOKOUTDEBUG");

                myLog = new ConnectLog(debugFlag != null, fileName);
                myLog.Error("Starting up");
            }
            catch (Exception exception)
            {
                // The exception may come before myLog is assigned, so it can still be null here.
                if (myLog != null)
                    myLog.Error("Caught exception starting up: " + exception.Message);
            }
		}

        /// <summary>
        /// Returns a path only when the add-in is loaded from disk rather than the global assembly
        /// cache. A build tree three folders up wins over a copy beside the add-in. An empty string
        /// means nothing was found, and it is also returned when any path or file call throws.
        /// </summary>
        private string LoadDebugAssemblyName()
        {
            Assembly thisAssembly = Assembly.GetExecutingAssembly();

            try
            {
                if (thisAssembly.GlobalAssemblyCache == false)
                {
                    string debugDll = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(thisAssembly.Location), @"..\..\..\Chrome\bin\debug\Lookout.dll");

                    if (File.Exists(debugDll))
                        return debugDll;

                    debugDll = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(thisAssembly.Location), @"Lookout.dll");

                    if (File.Exists(debugDll))
                        return debugDll;
                }
            }
            catch
            {
            }

            return string.Empty;
        }

        private string LoadAssemblyName()
        {
            string name = LoadDebugAssemblyName();

            if (name.Length > 0)
                return name;

            // Per-user settings are read before machine-wide ones, so a value under
            // HKEY_CURRENT_USER overrides one under HKEY_LOCAL_MACHINE.
            string key = @"Software\Lookout Software\Lookout";

            try
            {
                RegistryKey[] keys =  {   Registry.CurrentUser, Registry.LocalMachine   };

                foreach (RegistryKey k in keys)
                {
                    RegistryKey subKey = k.OpenSubKey(key);

                    if (subKey != null)
                    {
                        // A stored value of any type other than string makes this cast throw. That
                        // lands in the catch and falls back to the default path.
                        name = (string) subKey.GetValue("Assembly");

                        if (name != null)
                        {
                            myLog.Debug("Found assembly from " + subKey.Name + ": " + name);
                            return name;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                myLog.Error(string.Format("Caught error getting assemblyname name {0} - using default", exception.Message));
                
                name = null;
			}

            // Without the registry value, the default installation path is used.
            if (name == null || name.Length == 0)
                name = @"C:\Program Files\Lookout Software\Lookout\Lookout.DLL";
            return name;
        }
    }
}
