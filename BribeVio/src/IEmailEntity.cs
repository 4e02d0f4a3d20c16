/*
 * Declares a COM-visible record of one email, with each field as a get/set method pair. Fields
 * cover addressing, subject and body, timestamps, size, importance, MIME content, and the folder
 * and mailbox it came from. Recipient lists are arrays of IEmailAddress, while sender and
 * received-by are split into separate address and name strings.
 */
using System;
using System.Runtime.InteropServices;

namespace BribeVio
{
    #region Guid Info

    // Interface: IEmailEntity
    // Guid: 26e9a0e1-6e5d-4ee0-b4f1-599132b565fb
    [Guid("26E9A0E1-6E5D-4EE0-B4F1-599132B565FB"), ComVisible(true)]

    #endregion
    public interface IEmailEntity : IEntity
    {
        IEmailAddress[] getBccRecipients();
        void setBccRecipients(IEmailAddress[] bccRecipients);
        string getBody();
        void setBody(string body);
        IEmailAddress[] getCcRecipients();
        void setCcRecipients(IEmailAddress[] ccRecipients);
        string getCulture();
        void setCulture(string culture);
        DateTime getDateTimeCreated();
        void setDateTimeCreated(DateTime datetimeCreated);
        DateTime getDateTimeReceived();
        void setDateTimeReceived(DateTime datetimeReceived);
        DateTime getDateTimeSent();
        void setDateTimeSent(DateTime datetimeSent);
        string getFromAddress();
        void setFromAddress(string fromAddress);
        string getFromName();
        void setFromName(string fromName);
        Boolean isHasAttachments();
        void setHasAttachments(Boolean b);
        string getId();
        void setId(string id);
        string getImportance();
        void setImportance(string importance);
        string getLastModifiedName();
        void setLastModifiedName(string name);
        DateTime getLastModifiedTime();
        void setLastModifiedTime(DateTime lastModifiedTime);
        string getMimeContent();
        void setMimeContent(string mimeContent);
        string getParentFolderId();
        void setParentFolderId(string parentFolderId);
        /// <summary>
        /// MailBoxEntity is a struct, so the getter returns a copy; changing that copy's fields
        /// leaves the stored value alone unless it is passed back through setOriginalMailBox.
        /// </summary>
        MailBoxEntity getOriginalMailBox();
        void setOriginalMailBox(MailBoxEntity entity);
        string getParentFolderName();
        void setParentFolderName(string folderName);
        string getReceivedByAddress();
        void setReceivedByAddress(string receivedByAddress);
        string getReceivedByName();
        void setReceivedByName(string receivedByName);
        /// <summary>
        /// Size is typed as a string, not a number, so callers must parse it before comparing or
        /// summing sizes.
        /// </summary>
        string getSize();
        void setSize(string size);
        string getSubject();
        void setSubject(string subject);
        IEmailAddress[] getToRecipients();
        void setToRecipients(IEmailAddress[] toRecipients);
    }
}
