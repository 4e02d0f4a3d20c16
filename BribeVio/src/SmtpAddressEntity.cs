/*
 * Carries one SMTP address string for COM callers; setSMTPAddress stores it with no syntax check,
 * and getSMTPAddress returns exactly what was stored, null if it was never set.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.DirectoryServices;
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace BribeVio
{
    [Guid("3DEAD5D4-3994-4E2E-BB50-3FC2012DAE86"), ComVisible(true)]
    public class SmtpAddressEntity : ISmtpAddressEntity, IEntity
    {

        [MarshalAs(UnmanagedType.BStr)]
        public string sSMTPAddress;

        public string getSMTPAddress()
        {
            return sSMTPAddress;
        }

        public void setSMTPAddress(string value)
        {
            sSMTPAddress = value;
        }


    }


}
