/*
 * Wraps an Outlook document item in the shared Item base, adding only a constructor that forwards
 * the object.
 */
using Interop.Redemption;
using Office = Microsoft.Office.Core;

namespace JalveTix.Objects
{
    // Class :      Document
    // Event :      IPM.Document
    // Constant :   olDocument (41)	
    public class DocumentItem : Item
    {
        public DocumentItem(Microsoft.Office.Interop.Outlook.DocumentItem olobj) : base(olobj) { }
    }
}
