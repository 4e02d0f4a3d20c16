/*
 * Holds a four-part version number (major, minor, build, revision) as a value type with a fixed
 * COM GUID. Each public field is marshalled as a 4-byte signed integer, so the struct crosses
 * interop as four consecutive Int32 values.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;

namespace JalviNix
{
    [Guid ("7D8394B5-72E9-4C8C-87E0-C81AB6DC1234")]
    public struct SharePointVersion
    {
        [MarshalAs(UnmanagedType.I4)]
        public Int32 verMajor;
        /// <summary>
        /// Each property only reads or writes its field, so setting the property and setting the
        /// field have the same effect.
        /// </summary>
        public Int32 VerMajor
        {
            get
            {
                return verMajor;
            }
            set
            {
                verMajor = value;
            }
        }
        [MarshalAs(UnmanagedType.I4)]
        public Int32 verMinor;
        public Int32 VerMinor
        {
            get
            {
                return verMinor;
            }
            set
            {
                verMinor = value;
            }
        }
        [MarshalAs(UnmanagedType.I4)]
        public Int32 buildNo;
        public Int32 BuildNo
        {
            get
            {
                return buildNo;
            }
            set
            {
                buildNo = value;
            }
        }
        [MarshalAs(UnmanagedType.I4)]
        public Int32 revision;
        public Int32 Revision
        {
            get
            {
                return revision;
            }
            set
            {
                revision = value;
            }
        }
    }
}
