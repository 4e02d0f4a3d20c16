/*
 * COM-visible entity holding mailbox database names and server names as two separate string arrays
 * with get/set pairs; the interface itself does not link the entries of one to the other.
 */
using System;
using System.Runtime.InteropServices;

namespace BribeVio
{
    #region Guid Info

    // Interface: IMailBoxDataBaseEntity
    // Guid: 34b4eab4-1590-446f-baee-5570914bacdd
    [Guid("34B4EAB4-1590-446F-BAEE-5570914BACDD"), ComVisible(true)]

    #endregion
    public interface IMailBoxDataBaseEntity : IEntity
    {
        string[] getDatabaseNames();
        void setDatabaseNames(string[] databaseNames);
        string[] getServerNames();
        void setServerNames(string[] serverNames);
    }
}
