/*
 * Declares value types that carry SharePoint site collection, web, list, list field, list item,
 * service application, content database and web application details across COM interop. Every
 * struct keeps its data in public fields, each marshaled as a BSTR string or a fixed-size integer,
 * and wraps each field in a property that reads and writes that same field, so setting either one
 * changes what the other returns. Because they are structs, assignment and passing by value copy
 * them, so setting a property on a copy leaves the original unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace JalviNix
{
    /// <summary>
    /// The fixed Guid gives this struct a stable identity for COM registration, so it must stay the
    /// same once clients depend on it.
    /// </summary>
    [Guid("9A798073-C830-4F57-8D1A-C5BFA8B0F827")]
    public struct SiteCollectionEntity
    {
        /// <summary>
        /// Each string field is marshaled as a BSTR, so COM callers receive a length-prefixed wide
        /// string rather than a raw character pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string siteCollectionURL;

        [MarshalAs(UnmanagedType.BStr)]
        public string siteCollectionRelativeURL;

        [MarshalAs(UnmanagedType.BStr)]
        public string siteCollectionName;

        /// <summary>
        /// The property and the public field share one storage slot; code may use either, and both
        /// views always agree.
        /// </summary>
        public string SiteCollectionURL
        {
            get { return siteCollectionURL; }
            set { siteCollectionURL = value; }
        }
        public string SiteCollectionRelativeURL
        {
            get { return siteCollectionRelativeURL; }
            set { siteCollectionRelativeURL = value; }
        }
        public string SiteCollectionName
        {
            get { return siteCollectionName; }
            set { siteCollectionName = value; }
        }

    }

    [Guid("449ECF68-F208-4DF1-A9E6-603D70D1AB2F")]
    public struct WebEntity
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string webURL;

        [MarshalAs(UnmanagedType.BStr)]
        public string webRelativeURL;

        [MarshalAs(UnmanagedType.BStr)]
        public string webName;

        public string WebURL
        {
            get { return webURL; }
            set { webURL = value; }
        }
        public string WebRelativeURL
        {
            get { return webRelativeURL; }
            set { webRelativeURL = value; }
        }
        public string WebName
        {
            get { return webName; }
            set { webName = value; }
        }
    }        

    /// <summary>
    /// Four strings describe a list; the GUID is carried as text, not as a System.Guid, so no
    /// format check happens here.
    /// </summary>
    [Guid("CBDB34F4-2111-473B-99EA-83BFE05417F8")]
public struct ListEntity
{

    [MarshalAs(UnmanagedType.BStr)]
    public string listGuid;

    [MarshalAs(UnmanagedType.BStr)]
    public string listTitle;

    [MarshalAs(UnmanagedType.BStr)]
    public string listRelativeURL;

    [MarshalAs(UnmanagedType.BStr)]
    public string listURL;

    public string ListGuid
    {
        get { return listGuid; }
        set { listGuid = value; }
    }
    public string ListTitle
    {
        get { return listTitle; }
        set { listTitle = value; }
    }
    public string ListRelativeURL
    {
        get { return listRelativeURL; }
        set { listRelativeURL = value; }
    }
    public string ListURL
    {
        get { return listURL; }
        set { listURL = value; }
    }

   }

[Guid("A562F018-2C5C-4F31-ADCD-C6B8C7A44606")]
public struct ListFieldEntity
{

    [MarshalAs(UnmanagedType.BStr)]
    public string listFieldGuid;
    
    [MarshalAs(UnmanagedType.BStr)]
    public string listFieldTitle;

    [MarshalAs(UnmanagedType.BStr)]
    public string listFieldInternalName;

    public string ListFieldGuid
    {
        get { return listFieldGuid; }
        set { listFieldGuid = value; }
    }
    public string ListFieldTitle
    {
        get { return listFieldTitle; }
        set { listFieldTitle = value; }
    }
    public string ListFieldInternalName
    {
        get { return listFieldInternalName; }
        set { listFieldInternalName = value; }
    }

    /// <summary>
    /// Read-only text built from two fields with no backing storage, e.g. title "Due Date" and
    /// internal name "DueDate" give "Due Date (DueDate)".
    /// </summary>
    public string DisplayText
    {
        // C# concatenation treats a null field as empty, so a default struct yields " ()" rather
        // than throwing.
        get { return listFieldTitle + " (" + listFieldInternalName + ")"; }
    }
    
}

[Guid("B23B1E62-BEB1-4EE6-9477-72243467DBE5")]
public struct ListItemEntity
{
    /// <summary>
    /// I4 fixes the ID as a 32-bit signed integer on the COM side, matching the C# int.
    /// </summary>
    [MarshalAs(UnmanagedType.I4)]
    public int listItemID;

    [MarshalAs(UnmanagedType.BStr)]
    public string listItemGUID;

    [MarshalAs(UnmanagedType.BStr)]
    public string listName;

    [MarshalAs(UnmanagedType.BStr)]
    public string listItemTitle;

    /// <summary>
    /// I8 passes the value as a 64-bit integer; the struct holds no unit or conversion, so both
    /// sides must agree on how it encodes the date.
    /// </summary>
    [MarshalAs(UnmanagedType.I8)]
    public long listItemModifiedDate;

    [MarshalAs(UnmanagedType.BStr)]
    public string listItemModifiedBy;

    public int ListItemID
    {
        get { return listItemID; }
        set { listItemID = value; }
    }
    public string ListItemGUID
    {
        get { return listItemGUID; }
        set { listItemGUID = value; }
    }
    public string ListName
    {
        get { return listName; }
        set { listName = value; }
    }
    public string ListItemTitle
    {
        get { return listItemTitle; }
        set { listItemTitle = value; }
    }
    public long ListItemModifiedDate 
    {
        get { return listItemModifiedDate; }
        set { listItemModifiedDate = value; }
    }
    public string ListItemModifiedBy 
    {
        get { return listItemModifiedBy; }
        set { listItemModifiedBy = value; }
    }
}


    /// <summary>
    /// This struct and the two below each wrap a single name string, marshaled as a BSTR like the
    /// others.
    /// </summary>
    [Guid("63B223D1-B18E-457D-A973-26047E243B75")]
    public struct ServiceAppEnity
    {
    
        [MarshalAs(UnmanagedType.BStr)]
        public string serviceAppName;
    
        public string ServiceAppName
        {
            get { return serviceAppName; }
            set { serviceAppName = value; }
        }
    }

    [Guid("6B79B6F8-9C06-4E69-8024-D5C1D47B3546")]
    public struct ContentDBEnity
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string contentDBName;

        public string ContentDBName
        {
            get { return contentDBName; }
            set { contentDBName = value; }
        }
    }

    [Guid("16332D61-0FBC-443D-BE02-11E4CEE86C58")]
    public struct WebAppEnity
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string webAppName;
        public string WebAppName
        {
            get { return webAppName; }
            set { webAppName = value; }
        }
    }
}
