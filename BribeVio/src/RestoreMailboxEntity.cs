/*
 * Returns a single request ID string to COM callers; setRequestId stores the value unchanged and
 * getRequestId hands back the same string, null until it is first set.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.DirectoryServices;
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace BribeVio
{
    [Guid("BA0843E1-5D04-4FF0-83D4-E737FA162630"), ComVisible(true)]
    public class RestoreMailboxEntity : IRestoreMailboxEntity, IEntity
    {

        [MarshalAs(UnmanagedType.BStr)]
        public string sRequestId;

        public string getRequestId()
        {
            return sRequestId;
        }

        public void setRequestId(string requestId)
        {
            sRequestId = requestId;
        }

    }
}
