/*
 * Bundles search fields: recipient and sender lists, subject and body text, a date range, source
 * mailboxes and an attachment flag. Each field is public and has a get/set pair that stores it as
 * given. Unset fields keep their defaults: null for strings, arrays and the mailbox collection,
 * DateTime.MinValue for both dates and false for the attachment flag, so an unset flag cannot be
 * told apart from an explicit false.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.DirectoryServices;
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace BribeVio
{
    [Guid("FFD8941F-9D3F-4D3E-B2D3-6A9DC61985D6"), ComVisible(true)]
    public class SearchEntity : ISearchEntity, IEntity
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string[] sRecipients;

        [MarshalAs(UnmanagedType.BStr)]
        public string[] sSenders;

        [MarshalAs(UnmanagedType.BStr)]
        public string sMailSubject;

        [MarshalAs(UnmanagedType.BStr)]
        public string sMailBody;

        /// <summary>
        /// No check keeps sStartDate at or before sEndDate; a start later than the end is stored as
        /// is.
        /// </summary>
        public DateTime sStartDate;

        public DateTime sEndDate;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public MailBoxCollection arrSourceMailboxesEntity;

        [MarshalAs(UnmanagedType.Bool)]
        public bool bHasAttachment;

        public string[] getRecipients()
        {
            return sRecipients;
        }

        public void setRecipients(string[] recipients)
        {
            sRecipients = recipients;
        }

        public string[] getSenders()
        {
            return sSenders;
        }

        public void setSenders(string[] senders)
        {
            sSenders = senders;
        }

        public string getMailSubject()
        {
            return sMailSubject;
        }

        public void setMailSubject(string mailSubject)
        {
            sMailSubject = mailSubject;
        }

        public string getMailBody()
        {
            return sMailBody;
        }

        public void setMailBody(string mailBody)
        {
            sMailBody = mailBody;
        }

        public DateTime getStartDate()
        {
            return sStartDate;
        }

        public void setStartDate(DateTime datetime)
        {
            sStartDate = datetime;
        }

        public DateTime getEndDate()
        {
            return sEndDate;
        }

        public void setEndDate(DateTime datetime)
        {
            sEndDate = datetime;
        }

        /// <summary>
        /// Returns the MailBoxCollection itself, so edits to its arrays change what this entity
        /// holds.
        /// </summary>
        public MailBoxCollection getSourceMailboxesEntity()
        {
            return arrSourceMailboxesEntity;
        }

        public void setSourceMailboxesEntity(MailBoxCollection mailBoxCollection)
        {
            arrSourceMailboxesEntity = mailBoxCollection;
        }

        public bool isHasAttachment()
        {
            return bHasAttachment;
        }

        /// <summary>
        /// Assigns through this because the parameter has the same name as the field.
        /// </summary>
        public void setHasAttachment(bool bHasAttachment)
        {
            this.bHasAttachment = bHasAttachment;
        }
    }
}
