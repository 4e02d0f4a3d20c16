/*
 * COM-visible entity carrying one internal URL string through a get/set method pair instead of a
 * property, under a fixed interface ID.
 */
using System;
using System.Runtime.InteropServices;

namespace BribeVio
{
    #region Guid Info

    // Interface: IEWSPermissionEntity
    // Guid: 2a26280e-a69f-4481-aaea-e6789639891a
    [Guid("2A26280E-A69F-4481-AAEA-E6789639891A"), ComVisible(true)]

    #endregion
    public interface IEWSPermissionEntity : IEntity
    {
        string getInternalUrl();
        void setInternalUrl(string value);
    }
}
