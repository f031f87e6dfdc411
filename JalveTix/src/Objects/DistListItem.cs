/*
 * Wraps an Outlook distribution list in the shared Item base and adds nothing beyond the
 * forwarding constructor.
 */
using Interop.Redemption;
using Office = Microsoft.Office.Core;

namespace JalveTix.Objects
{
    // Class :      DistList
    // Event :      IPM.DistList
    // Constant :   olDistributionListItem (7)
    public class DistListItem : Item
    {
        public DistListItem(Microsoft.Office.Interop.Outlook.DistListItem olobj) : base(olobj) {}
    }
}
