/*
 * Describes a web application by URL, name, host and port as a value type with a fixed COM GUID.
 * The three strings are marshalled as BSTRs and the port as a 4-byte integer; each property reads
 * or writes its field unchanged.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;

namespace JalviNix
{
    [Guid("D3B7A861-E4EA-4483-8B15-CC08784F650B")]
    public struct WebApplicationEntity
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string url;
        public string Url { get { return url; } set { url = value; } }
        [MarshalAs(UnmanagedType.BStr)]
        public string name;
        public string Name { get { return name; } set { name = value; } }
        [MarshalAs(UnmanagedType.BStr)]
        public string host;
        public string Host { get { return host; } set { host = value; } }
        [MarshalAs(UnmanagedType.I4)]
        public Int32 port;
        public Int32 Port { get { return port; } set { port = value; } }
    }
}
