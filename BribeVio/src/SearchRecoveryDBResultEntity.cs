/*
 * Holds six strings describing one mailbox for COM callers: alias, display name, distinguished
 * name, end time, identity and mailbox size. All six are text, EndTime and MailboxSize included,
 * so they keep whatever formatting the producer used and must be parsed before any date or numeric
 * work. Each setter stores its argument unchanged, and because the parameters differ from the
 * fields only in case, no this qualifier is needed.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.DirectoryServices;
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace BribeVio
{
    [Guid("3C444BBE-37F2-4A41-98D0-5F1AD3668A1C"), ComVisible(true)]
    public class SearchRecoveryDBResultEntity : ISearchRecoveryDBResultEntity, IEntity
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string Alias;

        [MarshalAs(UnmanagedType.BStr)]
        public string DisplayName;

        [MarshalAs(UnmanagedType.BStr)]
        public string DistinguishedName;

        /// <summary>
        /// A time held as text rather than a DateTime like the dates in SearchRecoveryDBEntity, so
        /// comparing two end times means parsing them first.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string EndTime;

        [MarshalAs(UnmanagedType.BStr)]
        public string Identity;

        [MarshalAs(UnmanagedType.BStr)]
        public string MailboxSize;

        public string getAlias()
        {
            return Alias;
        }
        public void setAlias(string alias)
        {
            Alias = alias;
        }
        public string getDisplayName()
        {
            return DisplayName;
        }
        public void setDisplayName(string displayName)
        {
            DisplayName = displayName;
        }
        public string getDistinguishedName()
        {
            return DistinguishedName;
        }
        public void setDistinguishedName(string distinguishedName)
        {
            DistinguishedName = distinguishedName;
        }
        public string getEndTime()
        {
            return EndTime;
        }
        public void setEndTime(string endTime)
        {
            EndTime = endTime;
        }
        public string getIdentity()
        {
            return Identity;
        }
        public void setIdentity(string identity)
        {
            Identity = identity;
        }
        public string getMailboxSize()
        {
            return MailboxSize;
        }
        public void setMailboxSize(string mailboxsize)
        {
            MailboxSize = mailboxsize;
        }
    }

}
