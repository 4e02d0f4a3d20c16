/*
 * Wraps an array of folder names for COM clients; setFolders keeps the caller's array rather than
 * a copy, so later edits to that array show up through getFolders.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.DirectoryServices;
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace BribeVio
{
    [Guid("9F7CD3E0-AEA9-4387-BB3E-A3FAA57DFF1C"), ComVisible(true)]
    public class FolderNamesEntity : IFolderNamesEntity, IEntity
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string[] sArrFolders;
        public string[] getFolders()
        {
            return sArrFolders;
        }

        public void setFolders(string[] folders)
        {
            sArrFolders = folders;
        }
    }

}
