/*
 * Holds three strings for a repair request: a database name, a corruption type and a request ID,
 * each behind a get/set pair. Setters assign through this because the parameter hides the field of
 * the same name. The corruption type is free text; no list of allowed values is checked here.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.DirectoryServices;
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace BribeVio
{
    [Guid("14978FEB-EF85-4306-861D-2D276EF8053B"), ComVisible(true)]
    public class NewMailboxRepairRequestDetectEntity : INewMailboxRepairRequestDetectEntity, IEntity
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string rdbName;
        [MarshalAs(UnmanagedType.BStr)]
        public string corruptionType;
        [MarshalAs(UnmanagedType.BStr)]
        public string requestID;

        public string getRdbName()
        {
            return rdbName;
        }
        public void setRdbName(string rdbName)
        {
            this.rdbName = rdbName;
        }
        public string getCorruptionType()
        {
            return corruptionType;
        }
        public void setCorruptionType(string corruptionType)
        {
            this.corruptionType = corruptionType;
        }
        public string getRequestID()
        {
            return requestID;
        }
        public void setRequestID(string requestID)
        {
            this.requestID = requestID;
        }
    }
}
