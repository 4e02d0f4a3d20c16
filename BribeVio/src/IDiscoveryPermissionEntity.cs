/*
 * COM-visible entity holding one user name, exposed as a get/set method pair rather than a
 * property; the Guid fixes its COM interface ID.
 */
using System;
using System.Runtime.InteropServices;

namespace BribeVio
{
    #region Guid Info

    // Interface: IDiscoveryPermissionEntity
    // Guid: c4af2edd-5ef4-466a-97c8-fdf6daac9562
    [Guid("c4af2edd-5ef4-466a-97c8-fdf6daac9562"), ComVisible(true)]

    #endregion
    public interface IDiscoveryPermissionEntity : IEntity
    {
        string getUserName();
        void setUserName(string value);
    }
}
