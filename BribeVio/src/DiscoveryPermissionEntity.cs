/*
 * Holds one user name for a COM-visible permission result; the getter and setter read and write
 * the public field directly, so both routes always see the same value.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.DirectoryServices;
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace BribeVio
{
    [Guid("86B1A118-285F-4E7B-B8A9-FD41197172BE"), ComVisible(true)]
    public class DiscoveryPermissionEntity : IDiscoveryPermissionEntity, IEntity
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
