/*
 * Holds four string arrays for Exchange servers: names, domains, roles and versions. Each setter
 * stores the caller's array reference and each getter returns it, so lengths are never checked
 * against one another, and index i lines up across arrays only if the code that fills them keeps
 * that order.
 */
using System;
using System.Runtime.InteropServices;

namespace BribeVio
{
    [Guid("E1F3DB28-2305-483D-BDF6-90CB75E402CB"), ComVisible(true)]
    public class ExchangeServerEntity : IExchangeServerEntity, IEntity
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string[] sServerName;

        [MarshalAs(UnmanagedType.BStr)]
        public string[] sDomainName;

        [MarshalAs(UnmanagedType.BStr)]
        public string[] sServerRole;

        [MarshalAs(UnmanagedType.BStr)]
        public string[] sVersion;

        /// <summary>
        /// Returns the live array; changes to its elements are seen by this entity too.
        /// </summary>
        public string[] getServerName()
        {
            return sServerName;
        }

        public void setServerName(string[] serverName)
        {
            sServerName = serverName;
        }

        public string[] getDomainName()
        {
            return sDomainName;
        }

        public void setDomainName(string[] domainName)
        {
            sDomainName = domainName;
        }

        public string[] getServerRole()
        {
            return sServerRole;
        }

        public void setServerRole(string[] serverRole)
        {
            sServerRole = serverRole;
        }

        public string[] getVersion()
        {
            return sVersion;
        }

        public void setVersion(string[] version)
        {
            sVersion = version;
        }
    }
}
