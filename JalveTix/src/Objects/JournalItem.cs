/*
 * Wraps an Outlook journal entry in the shared Item base, adding only a constructor that forwards
 * the object.
 */
using Interop.Redemption;
using Office = Microsoft.Office.Core;

namespace JalveTix.Objects
{
    // Class :      Journal
    // Event :      IPM.Activity
    // Constant :   olJournal (42)
    public class JournalItem : Item
    {
        public JournalItem(Microsoft.Office.Interop.Outlook.JournalItem olobj) : base(olobj) {}
    }
}
