/*
 * Gathers a titled bug report of named objects, turns them into temporary files and hands them to
 * the handlers subscribed to the static Transmit event. Constructors raise the static Collect
 * event so subscribers can add data to every new report; BugReport has its own Collect, raised
 * after the base one. Send writes strings as text and other objects as XML, records the paths in
 * Files, clears the objects and raises Transmit, then deletes the temporary files. HashId
 * condenses the title and string objects into an MD5 hex string for spotting duplicates.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Soap;

using Rennonor.IO;
using Rennonor.Security;
using Rennonor.Xml;

namespace Rennonor.Diagnostics
{
    public class Report
    {
        public string Title;
        public string Body;
        public ArrayList Files;

        /// <summary>
        /// Holds DictionaryEntry pairs of name and value in insertion order; duplicate names are
        /// kept, and Send empties the list.
        /// </summary>
        private ArrayList Objects;

        public static event EventHandler Collect;

        public static event EventHandler Transmit;

        public static bool IsSendable { get { return Transmit != null; } }

        /// <summary>
        /// The HashId of a Report is used to uniquely identify a bug package
        /// so that duplicates can be avoided.
        /// </summary>
        /// <remarks>
        /// The base Report identifies duplicates by its title and its string contents.
        /// If there are more properties that contribute to the HashId then
        /// the HashId should be overridden in the derived class.
        /// </remarks>

        public virtual string HashId
        {
            get 
            {
                string hashid = String.Empty;
                try
                {
                    string items = Title;
                    // Only string values count, so reports with the same title and strings but
                    // different exception objects share a hash; after Send has cleared the
                    // objects, only the title is hashed.
                    foreach (DictionaryEntry entry in Objects)
                    {
                        if (entry.Value is string)
                            items += (string)entry.Value;
                    }

                    hashid = new MD5Hash(items).HexString;
                }
                catch (Exception e)
                {
                    Log.Debug("Could not calculate bugreport hash: {0}", e.Message);
                }

                return hashid;
            }
        }

        public Report(string title) : this() { Title = title; }
        public Report(string format, params object[] args) : this() { Title = String.Format(format, args); }

        public Report()
        {
            Title = "";
            Body = "";
            Files = new ArrayList();
            Objects = new ArrayList();

            // Handlers run before the title-taking constructors assign Title, so during Collect
            // they see an empty title.
            EventHandler collect = Collect;
            if (collect != null)
                collect(this, new EventArgs());
        }

        public void AddObject(String name, Object obj)
        {
            var entry = new DictionaryEntry(name, obj);
            Objects.Add(entry);
        }

        public void Send()
        {
            // serialize all of the objects
            var collection = new TempFileCollection();
            try
            {
                foreach (DictionaryEntry entry in Objects)
                {
                    var name = (string)entry.Key;
                    var obj = entry.Value;
                    // Null values are skipped without leaving any file or error note.
                    if (obj == null) continue;

                    var type = obj.GetType().Name;
                    
                    try
                    {
                        string fileName;
                        if (obj is string)
                        {
                            fileName = collection.Create(name + ".txt");
                            var sw = File.CreateText(fileName);
                            sw.WriteLine(obj.ToString());
                            sw.Close();
                        }
                        else
                        {
                            fileName = collection.Create(name + ".xml");
                            FastXmlSerializer.Save(fileName, obj, true);
                        }
                        Files.Add(fileName);
                    }
                    catch (Exception e)
                    {
                        // A failed object does not stop the others; the error text is appended to
                        // Body so the report still records it.
                        Body += String.Format("** error serializing {0} - {1}\n\n", type, e.ToString());
                    }


                }
                Objects.Clear();

                // transmit the information

                EventHandler transmit = Transmit;
                // Handlers run while the temporary files still exist; the finally block calls
                // Delete on the collection right after they return or throw, and also after the
                // exception thrown here when nobody subscribed.
                if (transmit != null)
                    transmit(this, new EventArgs());
                else
                    throw new InvalidOperationException("no Report transmitter has been established");
            }
            finally
            {
                collection.Delete();
            }
        }
    }

    public class BugReport : Report
    {
        public static event EventHandler Collect;

        public BugReport() 
        {
            try
            {
                // Runs after the base constructor has already raised Report.Collect; unlike that
                // one, failures from these handlers are logged and swallowed.
                var collect = Collect;
                if (collect != null)
                    collect(this, new EventArgs());
            }
            catch (Exception e)
            {
                Log.Debug("BugReport collection exception: {0}", e.Message);
            }
        }

        public BugReport(string title) : this() { Title = title; }

        /// <summary>
        /// Sends a bug report about subject, with the hash that identifies the place it comes
        /// from in its title and each attachment added to it.
        /// </summary>
        public static void Send(int hash, string subject, IList attachments)
        {
            // For example, subject "Crash" with hash 255 gives the title "Crash [H:FF]";
            // attachments are named Attachment1, Attachment2 and so on.
            var report = new BugReport(String.Format("{0} [H:{1:X}]", subject, hash));
            report.Body = subject;
            for (int i = 0; i < attachments.Count; i++)
                report.AddObject("Attachment" + (i + 1), attachments[i]);
            report.Send();
        }
    }
}
