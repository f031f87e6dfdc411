/*
 * Wraps any item object given as a plain object, and builds a display label from its class and
 * subject.
 */
namespace JalveTix.Objects
{
    // Class :      Unknown / Any
    public class UnknownItem : Item
    {
        public UnknownItem(object olobj) : base(olobj) {}

        public override string ToString()    // informational display function override
        {
            string s;
            // Conflict items show only "with conflict"; otherwise the class, plus a non-empty
            // subject, goes inside the label.
            if (! this.IsConflict)
            {
                s = Class.ToString();
                if (this.Subject.Length > 0)
                    s += " " + this.Subject;
            }
            else
                s = "with conflict";

            return string.Format("UnknownItem( {0} )", s);
        }
    }
}
