/*
 * Wraps an Outlook appointment in the shared Item base, which receives the interop object
 * unchanged through the constructor.
 */
using Office = Microsoft.Office.Core;
using Interop.Redemption;

namespace JalveTix.Objects
{
    // Class :      Appointment
    // Event :      IPM.Appointment
    // Constant :   olAppointment (26)	
    public class AppointmentItem : Item
    {
        public AppointmentItem(Microsoft.Office.Interop.Outlook.AppointmentItem olobj) : base(olobj) {}
    }
}
