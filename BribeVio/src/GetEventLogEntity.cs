/*
 * Holds a log name, a computer name and an instance ID as three strings for COM callers. Each
 * setter assigns through this because its parameter shares the field's name; without the qualifier
 * the assignment would hit the parameter and the field would stay null.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.DirectoryServices;
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace BribeVio
{
    [Guid("C6E18E64-660B-44F2-A44A-46A39168DA5D"), ComVisible(true)]
    public class GetEventLogEntity : IGetEventLogEntity, IEntity
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string logName;
        [MarshalAs(UnmanagedType.BStr)]
        public string computerName;
        [MarshalAs(UnmanagedType.BStr)]
        public string instanceID;

        public string getLogName()
        {
            return logName;
        }
        public void setLogName(string logName)
        {
            this.logName = logName;
        }
        public string getComputerName()
        {
            return computerName;
        }
        public void setComputerName(string computerName)
        {
            this.computerName = computerName;
        }
        /// <summary>
        /// The instance ID stays text; nothing here checks that it is numeric.
        /// </summary>
        public string getInstanceID()
        {
            return instanceID;
        }
        public void setInstanceID(string instanceID)
        {
            this.instanceID = instanceID;
        }
    }

}
