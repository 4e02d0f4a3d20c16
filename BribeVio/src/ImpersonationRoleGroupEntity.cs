/*
 * Holds an array of role group names for COM clients; the setter keeps the caller's array and the
 * getter returns that same reference, so an empty or null array passes through unchanged.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.DirectoryServices;
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace BribeVio
{
    [Guid("D7F3999D-BF7C-487D-97DA-CB965842E6E8"), ComVisible(true)]
    public class ImpersonationRoleGroupEntity : IImpersonationRoleGroupEntity, IEntity
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string[] ImpersonationRoleGroupName;

        public string[] getImpersonationRoleGroupName()
        {
            return ImpersonationRoleGroupName;
        }
        public void setImpersonationRoleGroupName(string[] names)
        {
            ImpersonationRoleGroupName = names;
        }
    }

}
