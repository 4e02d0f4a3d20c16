/*
 * COM-visible entity pairing one recovery database name with one server name, both plain strings
 * exposed through separate get/set method pairs.
 */
using System;
using System.Runtime.InteropServices;


namespace BribeVio
{
    #region Guid Info

    // Interface: IRecoveryDBEntity
    // Guid: c1fa931e-8fbc-4bf8-8234-3a03e6cb651f
    [Guid("C1FA931E-8FBC-4BF8-8234-3A03E6CB651F"), ComVisible(true)]

    #endregion
        public interface IRecoveryDBEntity : IEntity
    {
        string getRecoveryDBName();
        void setRecoveryDBName(string name);
        string getServerName();
        void setServerName(string name);
    }
}
