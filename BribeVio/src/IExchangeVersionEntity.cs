/*
 * COM-visible entity carrying one version value as a string, not a number, through a get/set
 * method pair.
 */
using System;
using System.Runtime.InteropServices;

namespace BribeVio
{
    #region Guid Info

    // Interface: IExchangeVersionEntity
    // Guid: f986304d-d448-4b03-b259-881763c1832c
    [Guid("F986304D-D448-4B03-B259-881763C1832C"), ComVisible(true)]

    #endregion
    public interface IExchangeVersionEntity : IEntity
    {
        string getVersion();
        void setVersion(string value);
    }
}
