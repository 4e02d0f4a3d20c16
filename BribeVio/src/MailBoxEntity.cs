/*
 * Value type describing a mailbox by SMTP address, name and server name; each string is marshalled
 * as a BSTR when it crosses to COM, and assignment copies all three fields.
 */
using System;
using System.Runtime.InteropServices;

namespace BribeVio
{
    #region Guid Info
    // Struct: MailBoxEntity
    // Guid: F1466922-E730-4C7E-B5B8-45E7785E9622
    [Guid("F1466922-E730-4C7E-B5B8-45E7785E9622")]

    #endregion
    public struct MailBoxEntity
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string SMTPAddress;

        [MarshalAs(UnmanagedType.BStr)]
        public string Name;

        [MarshalAs(UnmanagedType.BStr)]
        public string sServerName;
    }
}
