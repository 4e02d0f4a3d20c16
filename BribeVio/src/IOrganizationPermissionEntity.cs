/*
 * COM-visible entity holding one user name, exposed as a get/set method pair rather than a
 * property, under its own interface ID.
 */
using System;
using System.Runtime.InteropServices;

namespace BribeVio
{
    #region Guid Info

    // Interface: IOrganizationPermissionEntity
    // Guid: 1720da01-bae8-41c4-9b5f-a3dd7e345d85
    [Guid("1720DA01-BAE8-41C4-9B5F-A3DD7E345D85"), ComVisible(true)]

    #endregion
    public interface IOrganizationPermissionEntity : IEntity
    {
       string getUserName();
       void setUserName(string value);
    }
}
