/*
 * Names five restore levels, from site collection down to a single field, for COM callers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace JalviNix
{
    [Guid("8A3531FB-7FC9-46FA-971A-01FC97D2EB96")]
    public enum RestoreType
    {
        SiteCollection,
        SubSite,
        List,
        Item,
        Field
    }
}
