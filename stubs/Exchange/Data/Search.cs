// Stand-in for the EWS managed client library's folder and item searches (see Service.cs).
using System.Collections.Generic;
using System.Linq;
using ExchangeStandIn;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum FolderTraversal
    {
        Shallow,
        Deep
    }

    public class FolderView
    {
        public FolderView(int pageSize)
        {
            PageSize = pageSize;
        }

        public int PageSize { get; set; }
        public int Offset { get; set; }
        public FolderTraversal Traversal { get; set; }
    }

    public class ItemView
    {
        public ItemView(int pageSize)
        {
            PageSize = pageSize;
        }

        public int PageSize { get; set; }
        public int Offset { get; set; }
    }

    public class FindFoldersResults
    {
        public List<Folder> Folders { get; internal set; }
        public bool MoreAvailable { get; internal set; }
        public int? NextPageOffset { get; internal set; }
    }

    public class FindItemsResults<TItem> where TItem : Item
    {
        public List<TItem> Items { get; internal set; }
        public bool MoreAvailable { get; internal set; }
        public int? NextPageOffset { get; internal set; }
    }

    public partial class ExchangeService
    {
        /// <summary>One page of the folders below a folder: its children, or all below it when Deep.</summary>
        public FindFoldersResults FindFolders(FolderId parentFolderId, FolderView view)
        {
            MailFolder parent = Folder.Resolve(this, parentFolderId);
            List<MailFolder> all;
            lock (Organization.Sync)
                all = view.Traversal == FolderTraversal.Deep ? parent.Descendants().Skip(1).ToList() : parent.Folders.ToList();
            List<Folder> page = all.Skip(view.Offset).Take(view.PageSize).Select(f => new Folder(f, this)).ToList();
            bool more = view.Offset + page.Count < all.Count;
            return new FindFoldersResults { Folders = page, MoreAvailable = more, NextPageOffset = more ? view.Offset + page.Count : (int?)null };
        }

        /// <summary>One page of the items of a folder that match a query (see ExchangeStandIn.Query).</summary>
        public FindItemsResults<Item> FindItems(FolderId parentFolderId, string queryString, ItemView view)
        {
            // Unlike the library, which passes the query string to the server for an Advanced
            // Query Syntax search, this stub matches each item of the folder in process with
            // ExchangeStandIn.Query and its few terms.
            MailFolder parent = Folder.Resolve(this, parentFolderId);
            List<MailItem> all;
            lock (Organization.Sync)
                all = parent.Items.Where(i => Query.Matches(i, queryString)).ToList();
            List<Item> page = all.Skip(view.Offset).Take(view.PageSize).Select(i => Item.From(i, this)).ToList();
            bool more = view.Offset + page.Count < all.Count;
            return new FindItemsResults<Item> { Items = page, MoreAvailable = more, NextPageOffset = more ? view.Offset + page.Count : (int?)null };
        }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, ItemView view)
        {
            return FindItems(parentFolderId, null, view);
        }
    }
}

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    // The project names this namespace in a using directive; it calls nothing in it.
    internal class NamespacePlaceholder { }
}
