/*
 * Holds the fields for searching a recovery database: an identity, the database and mailbox names,
 * a date range, subject and body text, recipient and sender arrays, source mailboxes and an
 * attachment flag. It repeats every search field of SearchEntity and adds identity, recoveryDBName
 * and recoveryMailboxName, but it is a separate type, so a SearchEntity cannot be passed where
 * this one is expected. Every setter stores its argument unchanged and every getter returns the
 * stored value or reference.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.DirectoryServices;
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace BribeVio
{
    [Guid("D8D63E18-6211-41E8-B5E8-7621C02210F4"), ComVisible(true)]
    public class SearchRecoveryDBEntity : ISearchRecoveryDBEntity, IEntity
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string identity;

        [MarshalAs(UnmanagedType.BStr)]
        public string recoveryDBName;

        [MarshalAs(UnmanagedType.BStr)]
        public string recoveryMailboxName;

        /// <summary>
        /// startDate and endDate default to DateTime.MinValue and are not checked against each
        /// other here.
        /// </summary>
        public DateTime startDate;

        public DateTime endDate;

        [MarshalAs(UnmanagedType.BStr)]
        public string subject;

        [MarshalAs(UnmanagedType.BStr)]
        public string Body;

        [MarshalAs(UnmanagedType.BStr)]
        public string[] Recipients;

        [MarshalAs(UnmanagedType.BStr)]
        public string[] Senders;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public MailBoxCollection arrSourceMailboxesEntity;

        /// <summary>
        /// Marshalled as a four-byte Win32 BOOL; false also stands for never set.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool bHasAttachment;

        public string getIdentity()
        {
            return identity;
        }
        /// <summary>
        /// Setters whose parameter shares a field's name assign through this; Body, Recipients and
        /// Senders differ from their parameters only in case, so they need no qualifier.
        /// </summary>
        public void setIdentity(string identity)
        {
            this.identity = identity;
        }
        public string getRecoveryDBName()
        {
            return recoveryDBName;
        }
        public void setRecoveryDBName(string recoveryDBName)
        {
            this.recoveryDBName = recoveryDBName;
        }
        public string getRecoveryMailboxName()
        {
            return recoveryMailboxName;
        }
        public void setRecoveryMailboxName(string recoveryMailboxName)
        {
            this.recoveryMailboxName = recoveryMailboxName;
        }
        public DateTime getStartDate()
        {
            return startDate;
        }
        public void setStartDate(DateTime startDate)
        {
            this.startDate = startDate;
        }
        public DateTime getEndDate()
        {
            return endDate;
        }
        public void setEndDate(DateTime endDate)
        {
            this.endDate = endDate;
        }
        public string getSubject()
        {
            return subject;
        }
        public void setSubject(string subject)
        {
            this.subject = subject;
        }
        public string getBody()
        {
            return Body;
        }
        public void setBody(string body)
        {
            Body = body;
        }
        public string[] getRecipients()
        {
            return Recipients;
        }
        /// <summary>
        /// The array is kept by reference, not copied.
        /// </summary>
        public void setRecipients(string[] recipients)
        {
            Recipients = recipients;
        }
        public string[] getSenders()
        {
            return Senders;
        }
        public void setSenders(string[] senders)
        {
            Senders = senders;
        }
        public MailBoxCollection getSourceMailboxesEntity()
        {
            return arrSourceMailboxesEntity;
        }
        /// <summary>
        /// Stores the MailBoxCollection reference, so the collection is shared with whoever passed
        /// it.
        /// </summary>
        public void setSourceMailboxesEntity(MailBoxCollection sourceMailboxesEntity)
        {
            arrSourceMailboxesEntity = sourceMailboxesEntity;
        }
        public bool isHasAttachment()
        {
            return bHasAttachment;
        }
        public void setHasAttachment(bool b)
        {
            bHasAttachment = b;
        }
    }
}
