/*
 * COM-visible email address split into an address string and a display name string, each with its
 * own get/set method pair.
 */
using System;
using System.Runtime.InteropServices;

namespace BribeVio
{
    #region Guid Info

    // Interface: IEmailAddress
    // Guid: aae4a165-adad-41df-86ea-1c22b503a109
    [Guid("AAE4A165-ADAD-41DF-86EA-1C22B503A109"), ComVisible(true)]

    #endregion
    public interface IEmailAddress : IEntity
    {
        string getAddress();
        void setAddress(string address);
        string getName();
        void setName(string name);
    }
}
