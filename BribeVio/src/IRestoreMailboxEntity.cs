/*
 * COM-visible entity carrying a single request ID string through a get/set method pair rather than
 * a property.
 */
using System;
using System.Runtime.InteropServices;

namespace BribeVio
{
    #region Guid Info

    // Interface: IRestoreMailboxEntity
    // Guid: F931A0CB-B636-4BF1-8B36-47CED5E936E5
    [Guid("F931A0CB-B636-4BF1-8B36-47CED5E936E5"), ComVisible(true)]

    #endregion
    public interface IRestoreMailboxEntity : IEntity
    {
        string getRequestId();
        void setRequestId(string requestId);
    }
}
