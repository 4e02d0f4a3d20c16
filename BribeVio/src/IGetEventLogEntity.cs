/*
 * COM-visible entity holding event log query values: log name, computer name and instance ID. Each
 * is a string with a get/set pair, the ID included.
 */
using System;
using System.Runtime.InteropServices;

namespace BribeVio
{
    #region Guid Info

    // Interface: IGetEventLogEntity
    // Guid: 8e49f320-a8c0-48e4-90d3-376a1a19839e
    [Guid("8E49F320-A8C0-48E4-90D3-376A1A19839E"), ComVisible(true)]

    #endregion
    public interface IGetEventLogEntity : IEntity
    {
        string getLogName();
        void setLogName(string logName);
        string getComputerName();
        void setComputerName(string computerName);
        string getInstanceID();
        void setInstanceID(string instanceID);
    }
}
