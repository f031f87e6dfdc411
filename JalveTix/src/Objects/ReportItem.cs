using Interop.Redemption;
using Office = Microsoft.Office.Core;

namespace JalveTix.Objects
{
    // Class :      Report
    // Event :      REPORT.IPM.Note, REPORT.IPM.Schedule.Meeting.Resp.Neg, REPORT.IPM.Schedule.Meeting.Resp.Pos, REPORT.IPM.Schedule.Meeting.Resp.Tent
    // Constant :   olReport (46)	
    public class ReportItem : Item
    {
        /// <summary>
        /// One wrapper covers delivery reports and all meeting response reports.
        /// </summary>
        public ReportItem(Microsoft.Office.Interop.Outlook.ReportItem olobj) : base(olobj) {}
    }
}
