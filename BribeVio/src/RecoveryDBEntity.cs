/*
 * Pairs a recovery database name with a server name as two strings for COM callers. Both are
 * stored as given; RDBEntityCollection casts each incoming interface element to this type, so
 * other implementations cannot join that collection.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.DirectoryServices;
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace BribeVio
{
    [Guid("B04F7493-5D39-40F4-A05D-88ED12AF65F5"), ComVisible(true)]
    public class RecoveryDBEntity : IRecoveryDBEntity, IEntity
    {

        [MarshalAs(UnmanagedType.BStr)]
        public string sRecoveryDB;

        [MarshalAs(UnmanagedType.BStr)]
        public string sServerName;

        public string getRecoveryDBName()
        {
            return sRecoveryDB;
        }

        public void setRecoveryDBName(string name)
        {
            sRecoveryDB = name;
        }

        public string getServerName()
        {
            return sServerName;
        }

        public void setServerName(string name)
        {
            sServerName = name;
        }

    }


}
