/*
 * Gathers the fields of one mail message into a COM-visible record: recipients, sender, body, MIME
 * content, folder, timestamps and size. Every field is public and mirrored by a get/set pair that
 * stores or returns it unchanged, with no validation, copying or required order of calls. The
 * three recipient lists are held as EmailAddress arrays but exposed as IEmailAddress arrays, so
 * the setters cast and the getters rely on array covariance. Fields never set keep their defaults:
 * null for strings and arrays, false for HasAttachments, DateTime.MinValue for the dates.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.DirectoryServices;
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace BribeVio
{
    [Guid("CD1CC1F6-BC44-4062-B33F-6AE48BCE3F85"), ComVisible(true)]
    public class EmailEntity : IEmailEntity, IEntity
    {
        [MarshalAs(UnmanagedType.BStr)]
        public EmailAddress[] BccRecipients;

        [MarshalAs(UnmanagedType.BStr)]
        public string Body;
        
        [MarshalAs(UnmanagedType.BStr)]
        public EmailAddress[] CcRecipients;

        [MarshalAs(UnmanagedType.BStr)]
        public string Culture;

        /// <summary>
        /// The DateTime fields are stored as passed, Kind included; no time zone conversion happens
        /// here.
        /// </summary>
        public DateTime DateTimeCreated;

        public DateTime DateTimeReceived;

        public DateTime DateTimeSent;

        [MarshalAs(UnmanagedType.BStr)]
        public string FromAddress;
        [MarshalAs(UnmanagedType.BStr)]
        public string FromName;

        /// <summary>
        /// Marshalled as a four-byte Win32 BOOL rather than a one-byte value when passed to
        /// unmanaged code.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool HasAttachments;

        /// <summary>
        /// Id and ParentFolderId are opaque strings stored as given; nothing here checks their
        /// format.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string Id;

        [MarshalAs(UnmanagedType.BStr)]
        public string Importance;

        [MarshalAs(UnmanagedType.BStr)]
        public string LastModifiedName;

        public DateTime LastModifiedTime;

        /// <summary>
        /// MIME content is held as a string, so a caller with raw bytes must turn them into text
        /// before setting it.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string MimeContent;

        [MarshalAs(UnmanagedType.BStr)]
        public string ParentFolderId;

        [MarshalAs(UnmanagedType.BStr)]
        public MailBoxEntity OriginalMailBox;

        [MarshalAs(UnmanagedType.BStr)]
        public string ParentFolderName;

        [MarshalAs(UnmanagedType.BStr)]
        public string ReceivedByAddress;
        [MarshalAs(UnmanagedType.BStr)]
        public string ReceivedByName;

        /// <summary>
        /// Size is text, not a number, so callers format and parse it themselves; no unit is fixed
        /// here.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string Size;

        [MarshalAs(UnmanagedType.BStr)]
        public string Subject;

        [MarshalAs(UnmanagedType.BStr)]
        public EmailAddress[] ToRecipients;

        /// <summary>
        /// Returns the stored EmailAddress array itself, typed as IEmailAddress[] through array
        /// covariance; writing any other IEmailAddress implementation into a slot of the result
        /// throws ArrayTypeMismatchException.
        /// </summary>
        public IEmailAddress[] getBccRecipients()
        {
            return BccRecipients;
        }

        /// <summary>
        /// The cast checks the array's runtime type, not its elements: an EmailAddress[] or null is
        /// accepted, but an IEmailAddress[] holding only EmailAddress objects still throws
        /// InvalidCastException. The array is stored, not copied.
        /// </summary>
        public void setBccRecipients(IEmailAddress[] bccRecipients)
        {
            BccRecipients = (EmailAddress[])bccRecipients;
        }

        public string getBody()
        {
            return Body;
        }

        public void setBody(string body)
        {
            Body = body;
        }

        /// <summary>
        /// Same covariance rule as getBccRecipients: the caller receives the live array, so element
        /// changes show up here.
        /// </summary>
        public IEmailAddress[] getCcRecipients()
        {
            return CcRecipients;
        }

        /// <summary>
        /// Same cast rule as setBccRecipients; when the cast throws, the previous CcRecipients
        /// stays in place because the assignment never runs.
        /// </summary>
        public void setCcRecipients(IEmailAddress[] ccRecipients)
        {
            CcRecipients = (EmailAddress[])ccRecipients;
        }

        public string getCulture()
        {
            return Culture;
        }

        public void setCulture(string culture)
        {
            Culture = culture;
        }

        public DateTime getDateTimeCreated()
        {
            return DateTimeCreated;
        }

        public void setDateTimeCreated(DateTime datetimeCreated)
        {
            DateTimeCreated = datetimeCreated;
        }

        public DateTime getDateTimeReceived()
        {
            return DateTimeReceived;
        }

        public void setDateTimeReceived(DateTime datetimeReceived)
        {
            DateTimeReceived = datetimeReceived;
        }

        public DateTime getDateTimeSent()
        {
            return DateTimeSent;
        }

        public void setDateTimeSent(DateTime datetimeSent)
        {
            DateTimeSent = datetimeSent;
        }

        public string getFromAddress()
        {
            return FromAddress;
        }

        public void setFromAddress(string fromAddress)
        {
            FromAddress = fromAddress;
        }

        public string getFromName()
        {
            return FromName;
        }

        public void setFromName(string fromName)
        {
            FromName = fromName;
        }

        public bool isHasAttachments()
        {
            return HasAttachments;
        }

        public void setHasAttachments(bool b)
        {
            HasAttachments = b;
        }

        public string getId()
        {
            return Id;
        }

        public void setId(string id)
        {
            Id = id;
        }

        public string getImportance()
        {
            return Importance;
        }

        public void setImportance(string importance)
        {
            Importance = importance;
        }

        public string getLastModifiedName()
        {
            return LastModifiedName;
        }

        public void setLastModifiedName(string name)
        {
            LastModifiedName = name;
        }

        public DateTime getLastModifiedTime()
        {
            return LastModifiedTime;
        }

        public void setLastModifiedTime(DateTime lastModifiedTime)
        {
            LastModifiedTime = lastModifiedTime;
        }

        public string getMimeContent()
        {
            return MimeContent;
        }

        public void setMimeContent(string mimeContent)
        {
            MimeContent = mimeContent;
        }

        public string getParentFolderId()
        {
            return ParentFolderId;
        }

        public void setParentFolderId(string parentFolderId)
        {
            ParentFolderId = parentFolderId;
        }

        /// <summary>
        /// The getter hands back the same object that was set, so edits made through it change what
        /// this entity holds.
        /// </summary>
        public MailBoxEntity getOriginalMailBox()
        {
            return OriginalMailBox;
        }

        public void setOriginalMailBox(MailBoxEntity entity)
        {
            OriginalMailBox = entity;
        }

        public string getParentFolderName()
        {
            return ParentFolderName;
        }

        public void setParentFolderName(string folderName)
        {
            ParentFolderName = folderName;
        }

        public string getReceivedByAddress()
        {
            return ReceivedByAddress;
        }

        public void setReceivedByAddress(string receivedByAddress)
        {
            ReceivedByAddress = receivedByAddress;
        }

        public string getReceivedByName()
        {
            return ReceivedByName;
        }

        public void setReceivedByName(string receivedByName)
        {
            ReceivedByName = receivedByName;
        }

        public string getSize()
        {
            return Size;
        }

        public void setSize(string size)
        {
            Size = size;
        }

        public string getSubject()
        {
            return Subject;
        }

        public void setSubject(string subject)
        {
            Subject = subject;
        }

        /// <summary>
        /// Same covariance rule as the other recipient getters.
        /// </summary>
        public IEmailAddress[] getToRecipients()
        {
            return ToRecipients;
        }

        /// <summary>
        /// Same cast rule as setBccRecipients; null is accepted and stored.
        /// </summary>
        public void setToRecipients(IEmailAddress[] toRecipients)
        {
            ToRecipients = (EmailAddress[])toRecipients;
        }
    }

}
