using Interop.Redemption;
using Office = Microsoft.Office.Core;

namespace JalveTix.Objects
{
    // Class :      Post
    // Event :      IPM.Post
    // Constant :   olPost (37)	
    public class PostItem : Item
    {
        /// <summary>
        /// Wraps a post item with base behaviour only.
        /// </summary>
        public PostItem(Microsoft.Office.Interop.Outlook.PostItem olobj) : base(olobj) {}
    }
}
