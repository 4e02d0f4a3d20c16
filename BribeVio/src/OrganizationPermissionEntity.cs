/*
 * Keeps one user name for COM callers in the public sUserName field; the accessors add no checks,
 * so whatever string is set, null included, comes back unchanged.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.DirectoryServices;
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace BribeVio
{
    [Guid("9DBFE825-7799-408E-B5B0-AEEFAD9B062B"), ComVisible(true)]
    public class OrganizationPermissionEntity : IOrganizationPermissionEntity, IEntity
    {

        [MarshalAs(UnmanagedType.BStr)]
        public string sUserName;

        public String getUserName()
        {
            return sUserName;
        }

        public void setUserName(String value)
        {
            sUserName = value;
        }

    }

}
