/*
 * Wraps an Outlook meeting item in the shared Item base, adding only a constructor that forwards
 * the interop object.
 */
using Interop.Redemption;
using Office = Microsoft.Office.Core;

namespace JalveTix.Objects
{
    // Class :      Meeting
    // Event :      IPM.Schedule.Meeting
    // Constant :   olMeetingRequest (53)	
    public class MeetingItem : Item
    {
        public MeetingItem(Microsoft.Office.Interop.Outlook.MeetingItem olobj) : base(olobj) {}
    }
}
