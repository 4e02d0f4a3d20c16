/*
 * COM-visible entity holding one user name, exposed as a get/set method pair rather than a
 * property, under its own interface ID.
 */
using System;
using System.Runtime.InteropServices;

namespace BribeVio
{
    #region Guid Info

    // Interface: IImpersonationPermissionEntity
    // Guid: dbe8976c-8c31-483e-b1aa-84fa57ff22d9
    [Guid("dbe8976c-8c31-483e-b1aa-84fa57ff22d9"), ComVisible(true)]

    #endregion
    public interface IImpersonationPermissionEntity : IEntity
    {
        string getUserName();
        void setUserName(string value);
    }
}
