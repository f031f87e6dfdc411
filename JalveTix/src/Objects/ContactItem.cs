/*
 * Wraps an Outlook contact in Item, reading company, full name and job title by property name
 * through the base StringProp helper, and gives a display string from name and company.
 */
using Interop.Redemption;
using Office = Microsoft.Office.Core;

namespace JalveTix.Objects
{
    // Class :      Contact
    // Event :      IPM.Contact
    // Constant :   olContact (40)	
    public class ContactItem : Item
    {
        public ContactItem(Microsoft.Office.Interop.Outlook.ContactItem olobj) : base(olobj) {}

        public override string CompanyName { get { return this.StringProp("CompanyName"); } }
        public override string FullName { get { return this.StringProp("FullName"); } }
        public override string JobTitle { get { return this.StringProp("JobTitle"); } }

        public override string ToString()    // informational display function override
        {
            string s = this.FullName;
            // Company is appended in parentheses only when non-empty, so full name N with company
            // C displays as "N (C)".
            if (this.CompanyName.Length > 0)
                s += string.Format(" ({0})", this.CompanyName);
            return  s;
        }
    }
}
