/*
 * Collects three string arrays for COM clients: mailbox names, SMTP addresses and server names.
 * Each array is stored and returned by reference with no length checks, so callers that treat them
 * as matched by index must fill them in step.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.DirectoryServices;
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace BribeVio
{
    [Guid("4D0F0DAE-5541-4626-8BAB-8AB2832CD349"), ComVisible(true)]
    public class MailBoxCollection : IMailBoxCollection, IEntity
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public string[] arrMailBoxes;

        /// <summary>
        /// Has no MarshalAs attribute, unlike arrMailBoxes, so default array marshalling applies to
        /// it.
        /// </summary>
        public string[] arrSMTPAddress;

        public string[] arrServerName;

        public string[] getMailBoxes()
        {
            return arrMailBoxes;
        }

        public void setMailBoxes(string[] mailboxes)
        {
            arrMailBoxes = mailboxes;
        }

        public string[] getSMTPAddresses()
        {
            return arrSMTPAddress;
        }

        public void setSMTPAddresses(string[] smtpAddresses)
        {
            arrSMTPAddress = smtpAddresses;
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
