/*
 * Installs downloaded patch executables and then runs hook methods in a patched assembly through
 * reflection. CheckForPatch scans a Patch folder under local application data. It runs each .exe
 * whose signed manifest checks out, waits for it to exit, deletes it with its manifest and sets
 * the patched flag. RunBeforePatchStarted and RunAfterPatchStarted do nothing until that flag is
 * set. The first creates the hook object and the second reuses it, so they must be called in that
 * order after CheckForPatch.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Threading;
using System.Xml;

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
            string installDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string patchLocation = GetTempPatchLocation();
            if (Directory.Exists(patchLocation))
            {
                log.Debug("Found Patch Directory");
                DirectoryInfo dirInfo = new DirectoryInfo(patchLocation);
                FileInfo[] files = dirInfo.GetFiles();

                // First, we try to run any executables there that the update server's signed manifest vouches for.
                foreach (FileInfo file in files)
                {
                    // Lower-casing makes the match case-insensitive, so a file ending in ".EXE" is
                    // also picked up.
                    if (file.Extension.ToLower() == ".exe")
                    {
                        if (IsSigned(file.FullName))
                            RunPatch(Path.Combine(patchLocation, file.FullName), installDir);
                        else
                            log.Error("Not running patch file that no signed manifest vouches for: " + file.FullName);
                    }
                }

                // If after that, the directory is empty, delete it
                files = dirInfo.GetFiles();
                // Only files are counted. A folder holding just subfolders still reaches
                // Directory.Delete, which throws IOException for a non-empty folder, and that
                // exception is ignored.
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
                // The class is looked up by full name in the given assembly. A missing type yields
                // null rather than an exception, and that case is logged below.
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
                // Clearing the instance makes RunAfterPatchStarted skip its hook when this first
                // hook failed.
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
                p.StartInfo.Arguments = "/S";

                if (!p.Start())
                {
                    log.Error("Error starting patch file");
                }
                else
				{
                    log.Debug("Waiting for patch to install...");
                    // Polls every 500 ms until the installer exits. The patched flag is then set
                    // once the process ends, whatever its exit code.
                    while (!p.HasExited)
                        Thread.Sleep(500);

                    log.Debug("Patch is installed!");

                    patched = true;

                    log.Debug("Removing Patchfile: " + patchFile);
                    File.Delete(patchFile);
                    // If either delete throws, patched has already been set, and the catch below
                    // only logs the error.
                    File.Delete(patchFile + ManifestSuffix);
				}
                p.Dispose();
			}
            catch (Exception e)
            {
                log.Error("Caught exception trying to execute patch: " + e.Message);
            }
        }

        // The update manifest the downloader keeps beside a patch: signed by the update server, it gives the patch's MD5.
        private const string ManifestSuffix = ".xml";

        /// <summary>
        /// Returns true only when the manifest beside the file exists and holds exactly one
        /// XML-DSig Signature plus an MD5 element under its root. That signature must also verify
        /// against the RSA public key embedded as a resource, and the MD5 must match the file's
        /// hash. Any exception counts as unsigned.
        /// </summary>
        private static bool IsSigned(string patchFile)
        {
            if (!File.Exists(patchFile + ManifestSuffix))
                return false;
            try
            {
                XmlDocument manifest = new XmlDocument();
                manifest.PreserveWhitespace = true;
                // A null resolver stops the parser from fetching external DTDs or entities while
                // loading the manifest.
                manifest.XmlResolver = null;
                manifest.Load(patchFile + ManifestSuffix);
                XmlNodeList signatures = manifest.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
                XmlElement md5 = manifest.DocumentElement["MD5"];
                if (signatures.Count != 1 || md5 == null)
                    return false;
                SignedXml signed = new SignedXml(manifest);
                signed.LoadXml((XmlElement) signatures[0]);
                RSACryptoServiceProvider key = new RSACryptoServiceProvider();
                using (StreamReader reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("LookoutAddIn.LookoutDownloadPubKey.xml")))
                    key.FromXmlString(reader.ReadToEnd());
                using (MD5 hash = MD5.Create())
                using (FileStream file = File.OpenRead(patchFile))
                    return signed.CheckSignature(key) && md5.InnerText.Trim() == BitConverter.ToString(hash.ComputeHash(file)).Replace("-", "");
            }
            catch (Exception)
            {
                return false;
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
