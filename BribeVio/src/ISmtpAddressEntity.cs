/*
 * COM-visible entity carrying a single SMTP address string through a get/set method pair rather
 * than a property.
 */
using System;
using System.Runtime.InteropServices;

namespace BribeVio
{
    #region Guid Info

    // Interface: ISmtpAddressEntity
    // Guid: 1FC779A6-32B7-480A-900B-5E5978FFBA26
    [Guid("1FC779A6-32B7-480A-900B-5E5978FFBA26"), ComVisible(true)]

    #endregion
    public interface ISmtpAddressEntity : IEntity
    {
        string getSMTPAddress();
        void setSMTPAddress(string value);
    }
}
