/*
 * Reports a status and a completion percentage as two strings. The percentage stays text, so a
 * value such as "45%" or "45" is stored exactly as given, and callers must parse it before doing
 * any arithmetic with it.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.DirectoryServices;
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace BribeVio
{
    [Guid("2BCE52A2-C20E-4883-8658-78EEA093EF69"), ComVisible(true)]
    public class MailboxRestoreRequestEntity : IMailboxRestoreRequestEntity, IEntity
    {

        [MarshalAs(UnmanagedType.BStr)]
        public string sStatus;

        [MarshalAs(UnmanagedType.BStr)]
        public string sPercentComplete;

        public string getStatus()
        {
            return sStatus;
        }

        public void setStatus(string status)
        {
            sStatus = status;
        }

        public string getPercentComplete()
        {
            return sPercentComplete;
        }

        public void setPercentComplete(string percentComplete)
        {
            sPercentComplete = percentComplete;
        }

    }
}
