/*
 * COM-visible collection of mailboxes kept as three separate string arrays: names, SMTP addresses
 * and server names. Each array is replaced whole by its setter, and nothing here keeps their
 * lengths equal.
 */
using System;
using System.Runtime.InteropServices;

namespace BribeVio
{
    #region Guid Info

    // Interface: IMailBoxCollection
    // Guid: 77adb247-e509-41da-8b5c-7d11aa31d10f
    [Guid("77adb247-e509-41da-8b5c-7d11aa31d10f"), ComVisible(true)]

    #endregion
    public interface IMailBoxCollection : IEntity
    {
        String[] getMailBoxes();
        void setMailBoxes(String[] mailboxes);
        String[] getSMTPAddresses();
        void setSMTPAddresses(String[] smtpAddresses);
        String[] getServerNames();
        void setServerNames(String[] serverNames);
    }
}
