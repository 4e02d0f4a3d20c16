/*
 * COM-visible entity carrying a list of folder names as one string array, read and replaced whole
 * through a get/set pair.
 */
using System;
using System.Runtime.InteropServices;

namespace BribeVio
{
    #region Guid Info

    // Interface: IFolderNamesEntity
    // Guid: 88d63f0e-72af-4675-a3ab-17ea1c1417e0
    [Guid("88D63F0E-72AF-4675-A3AB-17EA1C1417E0"), ComVisible(true)]

    #endregion
    public interface IFolderNamesEntity : IEntity
    {
        string[] getFolders();
        void setFolders(string[] folders);
    }
}
