/*
 * COM-visible set of mail search criteria: recipient and sender lists, subject and body text, a
 * start and end date, source mailboxes and an attachment flag. Each is read and written through a
 * get/set pair.
 */
using System;
using System.Runtime.InteropServices;


namespace BribeVio
{
    #region Guid Info

    // Interface: ISearchEntity
    // Guid: 50BC7277-9043-4719-8DA6-AA6490FA90DC
    [Guid("50BC7277-9043-4719-8DA6-AA6490FA90DC"), ComVisible(true)]

    #endregion
    public interface ISearchEntity : IEntity
    {
        string[] getRecipients();
        void setRecipients(string[] recipients);
        string[] getSenders();
        void setSenders(string[] senders);
        string getMailSubject();
        void setMailSubject(string mailSubject);
        string getMailBody();
        void setMailBody(string mailBody);
        DateTime getStartDate();
        void setStartDate(DateTime datetime);
        DateTime getEndDate();
        void setEndDate(DateTime datetime);
        /// <summary>
        /// Takes the concrete MailBoxCollection class rather than IMailBoxCollection, so no other
        /// IMailBoxCollection implementation can be passed here.
        /// </summary>
        MailBoxCollection getSourceMailboxesEntity();
        void setSourceMailboxesEntity(MailBoxCollection mailBoxCollection);
        Boolean isHasAttachment();
        void setHasAttachment(Boolean bHasAttachment);
    }
}
