/*
 * Wraps an Outlook note and overrides four Item properties with fixed values: no attachments,
 * empty topic, normal importance, never unread.
 */
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Interop.Redemption;
using Office = Microsoft.Office.Core;

namespace JalveTix.Objects
{
    // Class :      Note
    // Event :      IPM.StickyNote
    // Constant :   olNote (5)	
    public class NoteItem : Item
    {
        public NoteItem(Microsoft.Office.Interop.Outlook.NoteItem olobj) : base(olobj) {}

        /// <summary>
        /// Gives null rather than an empty array, so callers enumerating attachments must check for
        /// null.
        /// </summary>
        public override IAttachment[] Attachments {get {return null;}}
        public override string ConversationTopic { get { return string.Empty; } }
        public override OlImportance Importance { get { return OlImportance.olImportanceNormal; } }
        public override bool UnRead { get { return false; } }
    }
}
