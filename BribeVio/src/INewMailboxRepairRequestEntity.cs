/*
 * COM-visible entity with the same string members as INewMailboxRepairRequestDetectEntity: Rdb
 * name, corruption type and request ID. Its own Guid means COM treats the two as distinct
 * interfaces.
 */
using System;
using System.Runtime.InteropServices;

namespace BribeVio
{
    #region Guid Info

    // Interface:     INewMailboxRepairRequestEntity
    // Guid:          8d8af870-efe7-43a6-a133-035f2324d982
    [Guid("8D8AF870-EFE7-43A6-A133-035F2324D982"), ComVisible(true)]

    #endregion
    public interface INewMailboxRepairRequestEntity : IEntity
    {
        string getRdbName();
        void setRdbName(string rdbName);
        string getCorruptionType();
        void setCorruptionType(string corruptionType);
        string getRequestID();
        void setRequestID(string requestID);
    }
}
