/*
 * Carries a database name, a corruption type and a request ID as plain strings for COM callers,
 * with the same fields and accessors as NewMailboxRepairRequestDetectEntity. Each setter writes
 * through this, since the parameter name matches the field and would otherwise shadow it. The
 * request ID is stored as given, with no format or uniqueness check.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.DirectoryServices;
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace BribeVio
{
    [Guid("603D25EC-F940-4B2B-820E-DBDBCB4DF083"), ComVisible(true)]
    public class NewMailboxRepairRequestEntity : INewMailboxRepairRequestEntity, IEntity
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
