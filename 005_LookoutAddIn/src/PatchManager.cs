using System;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace LookoutAddIn
{
    class PatchManager
    {
        private ConnectLog log;
        private object patch = null;
        private bool patched = false;

        public PatchManager(ConnectLog log)
        {
            this.log = log;
        }

        public void CheckForPatch()
        {
            string patchSource = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string patchLocation = GetTempPatchLocation();
            if (Directory.Exists(patchLocation))
            {
                log.Debug("Found Patch Directory");
                DirectoryInfo dirInfo = new DirectoryInfo(patchLocation);
                FileInfo[] files = dirInfo.GetFiles();

                // First, we try to run any executables there.
                foreach (FileInfo file in files)
                {
                    if (file.Extension.ToLower() == ".exe")
                    {
                        RunPatch(Path.Combine(patchLocation, file.FullName), patchSource);
                    }
                }

                // If after that, the directory is empty, delete it
                files = dirInfo.GetFiles();
                if (files.Length == 0)
                {
                    log.Debug("Deleting empty patch directory");
                    try
                    {
                        Directory.Delete(patchLocation);
                    }
                    catch (IOException)
                    {
                        // doesn't matter
                    }
                }
            }
        }

        public void RunBeforePatchStarted(Assembly patchedAssembly)
        {
            if (!patched)
                return;

            log.Debug("Running pre patch logic");

            try
            {
                patch = patchedAssembly.CreateInstance("Chrome.PatchLogic");
                if (patch != null)
                {
                    Type patchType = patch.GetType();
					patchType.InvokeMember("BeforePatchStarted", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, patch, new object[0]);
				}
                else
					log.Error("Couldn't create instance of Chrome.PatchLogic class");
			}
            catch (Exception e)
            {
                log.Error("Caught loading patch interface ("+e.ToString()+")");
                patch = null;
            }
        }

        public void RunAfterPatchStarted()
        {
            if (!patched)
                return;

            log.Debug("Running post patch logic");

            if (patch != null)
            {
                try
                {
                    Type patchType = patch.GetType();
                    patchType.InvokeMember("AfterPatchStarted", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, patch, null);
                }
                catch (Exception e)
                {
                    log.Debug("Could not run AfterPatchStarted: " + e.Message);
                }
            }
        }

        private void RunPatch(string patchFile, string installDir)
        {
            log.Error("Running Patchfile: " + patchFile);
            try
            {
                Process p = new Process();
                p.StartInfo.FileName = patchFile;
                string args = "/S";
                p.StartInfo.Arguments = args;

                if (!p.Start())
                {
                    log.Error("Error starting patch file");
                }
                else
				{
                    log.Debug("Waiting for patch to install...");
                    while (!p.HasExited)
                        Thread.Sleep(500);

                    log.Debug("Patch is installed!");
				}

                patched = true;

                log.Debug("Removing Patchfile: " + patchFile);
                File.Delete(patchFile);
			}
            catch (Exception e)
            {
                log.Error("Caught exception trying to execute patch: " + e.Message);
            }
        }

        private static string GetTempPatchLocation()
        {
            string basePath =
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(basePath, "Patch");
        }
	}
}
