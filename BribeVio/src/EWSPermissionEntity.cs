/*
 * Carries one internal URL string for COM clients; getInternalUrl and setInternalUrl go straight
 * to the public field, which stays null until a value is stored.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.DirectoryServices;
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace BribeVio
{
    [Guid("C8FF4E73-3667-44F6-A25C-5300E210957C"), ComVisible(true)]
    public class EWSPermissionEntity : IEWSPermissionEntity, IEntity
    {

        [MarshalAs(UnmanagedType.BStr)]
        public string sInternalUrl;

        public String getInternalUrl()
        {
            return sInternalUrl;
        }

        public void setInternalUrl(String value)
        {
            sInternalUrl = value;
        }

    }

}
