/*
 * COM-visible entity with an Rdb name, a corruption type and a request ID as strings with get/set
 * pairs. It has the same members as INewMailboxRepairRequestEntity but a separate Guid, so COM
 * treats the two as unrelated.
 */
using System;
using System.Runtime.InteropServices;


namespace BribeVio
{
    #region Guid Info

    // Interface:     INewMailboxRepairRequestDetectEntity
    // Guid:          2c1889a3-6c1e-4b1a-a05d-224e8d33249f
    [Guid("2C1889A3-6C1E-4B1A-A05D-224E8D33249F"), ComVisible(true)]

    #endregion
    public interface INewMailboxRepairRequestDetectEntity : IEntity
    {
        string getRdbName();
        void setRdbName(string rdbName);
        string getCorruptionType();
        void setCorruptionType(string corruptionType);
        string getRequestID();
        void setRequestID(string requestID);
    }
}
