using Interop.Redemption;

namespace JalveTix.Objects
{
    // Class :      Task
    // Event :      IPM.Task
    // Constant :   olTask (48)
    public class TaskItem : Item
    {
        /// <summary>
        /// Wraps a task; nothing overridden.
        /// </summary>
        public TaskItem(Microsoft.Office.Interop.Outlook.TaskItem olobj) : base(olobj) {}
    }
}
