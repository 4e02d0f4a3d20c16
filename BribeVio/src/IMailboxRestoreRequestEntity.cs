/*
 * COM-visible entity reporting a restore request's status and percent complete. Both are strings,
 * so the percentage must be parsed before any arithmetic.
 */
using System;
using System.Runtime.InteropServices;

namespace BribeVio
{
    #region Guid Info

    // Interface: IMailboxRestoreRequestEntity
    // Guid: 466df916-5379-45f0-86e5-84b58c67292b
    [Guid("466DF916-5379-45F0-86E5-84B58C67292B"), ComVisible(true)]

    #endregion
    public interface IMailboxRestoreRequestEntity : IEntity
    {
        string getStatus();
        void setStatus(string status);
        string getPercentComplete();
        void setPercentComplete(string percentComplete);
    }
}
