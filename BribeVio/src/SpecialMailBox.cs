/*
 * Supplies a display name constant; ComVisible(false) keeps this class hidden from COM clients.
 */
using System.Runtime.InteropServices;
using System.DirectoryServices;
using Microsoft.Exchange.WebServices.Data;

namespace BribeVio
{
    [ComVisible(false)]
    public class SpecialMailBox
    {
        public const string DefaultDiscoverySearchMailboxDisplayName = "Discovery Search Mailbox";
    }
}
