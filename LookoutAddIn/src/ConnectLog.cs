/*
 * Appends timestamped lines to one log file and creates its folder when needed. Error always
 * writes, while Debug writes only when the flag given at construction is set. Any failure to write
 * is silently dropped, so logging never throws to callers.
 */
using System;
using System.IO;

namespace LookoutAddIn
{
    class ConnectLog
    {
        bool debugFlag;
        string fileName;

        public ConnectLog(bool debugFlag, string fileName)
        {
            this.debugFlag = debugFlag;
            this.fileName = fileName;
        }

        public void Debug(string s)
        {
            if (debugFlag)
                WriteLog(s);
        }

        public void Error(string s)
        {
            WriteLog(s);
        }
        private void WriteLog(string s)
        {
            try
            {
                if (Directory.Exists(Path.GetDirectoryName(fileName)) == false)
                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));

                // The timestamp uses the current culture's default date-time format.
                s = DateTime.Now.ToString() + " " + s;

                using (StreamWriter writer = File.AppendText(fileName))
                    writer.WriteLine(s);
            }
            catch (Exception)
            {
            }
        }
    }
}
