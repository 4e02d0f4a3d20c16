/*
 * COM-visible search request against a recovery database. It holds an identity, recovery database
 * and mailbox names, a date range, subject and body text, recipient and sender lists, source
 * mailboxes and an attachment flag, all through get/set pairs. It repeats the criteria of
 * ISearchEntity without inheriting from it, so one type cannot stand in for the other.
 */
using System;
using System.Runtime.InteropServices;


namespace BribeVio
{
    #region Guid Info

    // Interface:     ISearchRecoveryDBEntity
    // Guid:          9a7b72a5-2718-4bcd-a033-b68c33594f22
    [Guid("9a7b72a5-2718-4bcd-a033-b68c33594f22"), ComVisible(true)]

    #endregion
    public interface ISearchRecoveryDBEntity : IEntity
    {
        string getIdentity();
        void setIdentity(string identity);
        string getRecoveryDBName();
        void setRecoveryDBName(string recoveryDBName);
        string getRecoveryMailboxName();
        void setRecoveryMailboxName(string recoveryMailboxName);
        DateTime getStartDate();
        void setStartDate(DateTime startDate);
        DateTime getEndDate();
        void setEndDate(DateTime endDate);
        string getSubject();
        void setSubject(string subject);
        string getBody();
        void setBody(string body);
        string[] getRecipients();
        void setRecipients(string[] recipients);
        string[] getSenders();
        void setSenders(string[] senders);
        MailBoxCollection getSourceMailboxesEntity();
        void setSourceMailboxesEntity(MailBoxCollection sourceMailboxesEntity);
        Boolean isHasAttachment();
        void setHasAttachment(Boolean b);
    }
}
