/*
 * Contract for objects that expose their child folders as a FolderList, which NameSpace
 * implements.
 */
using Microsoft.Office.Interop;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace JalveTix.Objects
{
    public interface ISubFolders
    {
        FolderList Folders { get; }
    }
}
