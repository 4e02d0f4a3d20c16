/*
 * COM-visible result row for a recovery database search: alias, display name, distinguished name,
 * end time, identity and mailbox size. All six are strings, including end time and size, so
 * callers must parse those before comparing them.
 */
using System;
using System.Runtime.InteropServices;


namespace BribeVio
{
    #region Guid Info

    // Interface: ISearchRecoveryDBResultEntity
    // Guid: e6f2b9a1-2d67-46c0-aaee-66752f7e12b0
    [Guid("e6f2b9a1-2d67-46c0-aaee-66752f7e12b0"), ComVisible(true)]

    #endregion
    public interface ISearchRecoveryDBResultEntity : IEntity
    {
        string getAlias();
        void setAlias(string alias);
        string getDisplayName();
        void setDisplayName(string displayName);
        string getDistinguishedName();
        void setDistinguishedName(string distinguishedName);
        string getEndTime();
        void setEndTime(string endTime);
        string getIdentity();
        void setIdentity(string identity);
        string getMailboxSize();
        void setMailboxSize(string mailboxsize);
    }
}
