/*
 * Keeps a single version string for COM callers; the value is stored exactly as passed, so no
 * parsing or comparison of versions happens here.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.DirectoryServices;
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace BribeVio
{
    [Guid("E9037CCE-CECF-408B-A6F3-6C1C781C7985"), ComVisible(true)]
    public class ExchangeVersionEntity : IExchangeVersionEntity, IEntity
    {

        [MarshalAs(UnmanagedType.BStr)]
        public string sVersion;

        public String getVersion()
        {
            return sVersion;
        }

        public void setVersion(String value)
        {
            sVersion = value;
        }

    }

}
