/*
 * Stores one user name string for COM callers; getUserName and setUserName read and write the
 * public sUserName field with no checks, so null and empty values are kept.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.DirectoryServices;
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace BribeVio
{
    [Guid("C2B60A50-3CFD-4DDF-9B94-48756A4AF58A"), ComVisible(true)]
    public class ImpersonationPermissionEntity : IImpersonationPermissionEntity, IEntity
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
