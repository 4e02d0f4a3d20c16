/*
 * Pairs an array of mailbox database names with an array of server names for COM clients. Both
 * arrays are kept by reference and may differ in length; nothing here ties database i to server i
 * unless the code that fills them does.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.DirectoryServices;
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace BribeVio
{
    [Guid("6E88DCC2-3D08-4080-B433-BAC16F2DF5DC"), ComVisible(true)]
    public class MailBoxDataBaseEntity : IMailBoxDataBaseEntity, IEntity
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public string[] arrDatabaseName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public string[] arrServerName;

        public string[] getDatabaseNames()
        {
            return arrDatabaseName;
        }

        public void setDatabaseNames(string[] databaseNames)
        {
            arrDatabaseName = databaseNames;
        }

        public string[] getServerNames()
        {
            return arrServerName;
        }

        public void setServerNames(string[] serverNames)
        {
            arrServerName = serverNames;
        }
    }
}
