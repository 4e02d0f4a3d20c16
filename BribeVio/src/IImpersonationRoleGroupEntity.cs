/*
 * COM-visible entity holding an array of impersonation role group names, read and replaced as a
 * whole array through one get/set pair.
 */
using System;
using System.Runtime.InteropServices;

namespace BribeVio
{
    #region Guid Info

    // Interface: IImpersonationRoleGroupEntity
    // Guid: 558DC24F-FCA5-40F3-88F1-F2CAC4E3CBD0
    [Guid("558DC24F-FCA5-40F3-88F1-F2CAC4E3CBD0"), ComVisible(true)]

    #endregion
    public interface IImpersonationRoleGroupEntity : IEntity
    {
        string[] getImpersonationRoleGroupName();
        void setImpersonationRoleGroupName(string[] names);
    }
}
