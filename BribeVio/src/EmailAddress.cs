/*
 * Pairs an address with a display name as a COM-visible value object. Each field is public and
 * also reachable through a get/set pair with no checks, so null or empty strings are kept exactly
 * as given.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.DirectoryServices;
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace BribeVio
{
    [Guid("99DFE6C6-1E84-40D9-9A23-8FA47B08D387"), ComVisible(true)]
    public class EmailAddress : IEmailAddress, IEntity
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string Address;
        [MarshalAs(UnmanagedType.BStr)]
        public string Name;

        public string getAddress()
        {
            return Address;
        }

        public void setAddress(string address)
        {
            Address = address;
        }

        public string getName()
        {
            return Name;
        }

        public void setName(string name)
        {
            Name = name;
        }

    }

}
