/*
 * COM-visible entity holding Exchange server names, domain names, roles and versions as four
 * separate string arrays with get/set pairs; the interface does not keep their lengths in step.
 */
using System;
using System.Runtime.InteropServices;

namespace BribeVio
{
    #region Guid Info

    // Interface: IExchangeServerEntity
    // Guid: b7cd118e-34de-4e3d-af8c-033601716c94
    [Guid("B7CD118E-34DE-4E3D-AF8C-033601716C94"), ComVisible(true)]

    #endregion
    public interface IExchangeServerEntity : IEntity
    {
        string[] getServerName();
        void setServerName(String[] serverName);
        string[] getDomainName();
        void setDomainName(string[] domainName);
        string[] getServerRole();
        void setServerRole(string[] serverRole);
        string[] getVersion();
        void setVersion(string[] version);
    }
}
