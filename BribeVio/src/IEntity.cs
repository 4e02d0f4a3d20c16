using System;
using System.Runtime.InteropServices;


namespace BribeVio
{
    #region Guid Info

    // Interface: IEntity
    // Guid: 5e0c7f3a-2d64-4b8e-9f1a-7c3b2a6d4e10
    [Guid("5E0C7F3A-2D64-4B8E-9F1A-7C3B2A6D4E10"), ComVisible(true)]

    #endregion
    /// <summary>
    /// Marks the entities that cross the COM boundary.
    /// </summary>
    public interface IEntity
    {
    }
}
