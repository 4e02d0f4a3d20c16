/*
 * COM-visible collection wrapping an array of IRecoveryDBEntity, which can only be read or
 * replaced as a whole array through its get/set pair.
 */
using System;
using System.Runtime.InteropServices;

namespace BribeVio
{
    #region Guid Info

    // Interface: IRDBEntityCollection
    // Guid: b93a9b28-1ee3-4298-8eb7-9a98dce552c2
    [Guid("b93a9b28-1ee3-4298-8eb7-9a98dce552c2"), ComVisible(true)]

    #endregion
    public interface IRDBEntityCollection : IEntity
    {
        IRecoveryDBEntity[] getRDBEntity();
        void setRDBEntity(IRecoveryDBEntity[] entities);
    }
}
