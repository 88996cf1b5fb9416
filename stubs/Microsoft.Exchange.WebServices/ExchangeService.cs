// Stand-in for the EWS client library and the Exchange server behind it. The service works on an
// in-process store of mailboxes kept for the life of the process; each call traces one line on
// the response it computed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Exchange.WebServices.Autodiscover;

namespace Microsoft.Exchange.WebServices.Data
{
    public class ExchangeService
    {
        /// <summary>
        /// Mailboxes live in this static dictionary, shared by every service instance for the life
        /// of the process. The real library keeps no mailbox data and sends each call to a server.
        /// </summary>
        private static readonly Dictionary<string, Mailbox> Mailboxes =
            new Dictionary<string, Mailbox>(StringComparer.OrdinalIgnoreCase);

        private string _discoveredAddress;

        /// <summary>
        /// The requested version is ignored in this stub; the real class records it as
        /// RequestedServerVersion.
        /// </summary>
        public ExchangeService(ExchangeVersion requestedServerVersion)
        {
        }

        public WebCredentials Credentials { get; set; }
        public ITraceListener TraceListener { get; set; }
        public TraceFlags TraceFlags { get; set; }
        public bool TraceEnabled { get; set; }
        public ImpersonatedUserId ImpersonatedUserId { get; set; }
        public Dictionary<string, string> HttpHeaders { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Only checks that the address has one @ with no spaces and ignores the redirection
        /// callback. The real method queries Autodiscover endpoints over the network and sets Url.
        /// </summary>
        public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            if (!IsSmtpAddress(emailAddress))
            {
                Trace("Autodiscover " + emailAddress + ": no mailbox");
                throw new AutodiscoverLocalException("No appropriate Autodiscover SMTP address was found for " + emailAddress);
            }
            _discoveredAddress = emailAddress;
            Trace("Autodiscover " + emailAddress + ": found");
        }

        public FindFoldersResults FindFolders(FolderId parentFolderId, SearchFilter searchFilter, FolderView view)
        {
            var mailbox = Open("FindFolders");
            var parent = FolderIn(mailbox, parentFolderId, "FindFolders");
            var found = mailbox.Below(parent.UniqueId, view.Traversal == FolderTraversal.Deep)
                .Where(searchFilter.Matches).Take(view.PageSize).Select(f => (Folder) f.Copy(this)).ToList();
            Trace("FindFolders " + mailbox.Address + " under " + parent.DisplayName + ": " + found.Count + " found");
            return new FindFoldersResults(found);
        }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, SearchFilter searchFilter, ItemView view)
        {
            var mailbox = Open("FindItems");
            var folder = FolderIn(mailbox, parentFolderId, "FindItems");
            var found = mailbox.Items
                .Where(i => i.ParentId == folder.UniqueId && (searchFilter == null || searchFilter.Matches(i)))
                .Take(view.PageSize).Select(i => (Item) i.Copy(this)).ToList();
            Trace("FindItems " + mailbox.Address + " in " + folder.DisplayName + ": " + found.Count + " found");
            return new FindItemsResults<Item>(found);
        }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, ItemView view)
        {
            return FindItems(parentFolderId, null, view);
        }

        public ServiceResponseCollection<ServiceResponse> CreateItems(IEnumerable<Item> items, FolderId parentFolderId,
            MessageDisposition? messageDisposition, SendInvitationsMode? sendInvitationsMode)
        {
            if (!items.Any())
            {
                throw new ArgumentException("The collection is empty.", "items");
            }
            return SaveItems("CreateItems", items, parentFolderId);
        }

        /// <summary>
        /// Saves each item with a new id; a contact whose address is not local@domain is refused.
        /// </summary>
        internal ServiceResponseCollection<ServiceResponse> SaveItems(string operation, IEnumerable<Item> items, FolderId parentFolderId)
        {
            var mailbox = Open(operation);
            var folder = FolderIn(mailbox, parentFolderId, operation);
            var responses = new ServiceResponseCollection<ServiceResponse>();
            foreach (var item in items)
            {
                var contact = item as Contact;
                if (contact != null && contact.EmailAddresses.Contains(EmailAddressKey.EmailAddress1) &&
                    !IsSmtpAddress(contact.EmailAddresses[EmailAddressKey.EmailAddress1].Address))
                {
                    responses.Add(new ServiceResponse(ServiceError.ErrorInvalidPropertyValue,
                        "The e-mail address '" + contact.EmailAddresses[EmailAddressKey.EmailAddress1].Address + "' is not valid."));
                    continue;
                }
                mailbox.Store(item, folder.UniqueId, mailbox.Items);
                responses.Add(new ServiceResponse());
            }
            var rejected = responses.Count(r => r.Result == ServiceResult.Error);
            Trace(operation + " " + mailbox.Address + " in " + folder.DisplayName + ": " + (responses.Count - rejected) +
                  " saved, " + rejected + " rejected" + (rejected > 0 ? " (ErrorInvalidPropertyValue)" : ""));
            return responses;
        }

        internal Folder BindFolder(FolderId id)
        {
            var mailbox = Open("GetFolder");
            var folder = FolderIn(mailbox, id, "GetFolder");
            Trace("GetFolder " + mailbox.Address + ": " + folder.DisplayName);
            return (Folder) folder.Copy(this);
        }

        internal void SaveFolder(Folder folder, FolderId parentFolderId)
        {
            var mailbox = Open("CreateFolder");
            var parent = FolderIn(mailbox, parentFolderId, "CreateFolder");
            mailbox.Store(folder, parent.UniqueId, mailbox.Folders);
            Trace("CreateFolder " + mailbox.Address + " in " + parent.DisplayName + ": " + folder.DisplayName);
        }

        internal void EmptyFolder(FolderId id, bool deleteSubFolders)
        {
            var mailbox = Open("EmptyFolder");
            var folder = FolderIn(mailbox, id, "EmptyFolder");
            var subFolders = deleteSubFolders ? mailbox.Below(folder.UniqueId, true).ToList() : new List<Folder>();
            var folderIds = new HashSet<string>(subFolders.Select(f => f.UniqueId)) {folder.UniqueId};
            var items = mailbox.Items.RemoveAll(i => folderIds.Contains(i.ParentId));
            mailbox.Folders.RemoveAll(subFolders.Contains);
            Trace("EmptyFolder " + mailbox.Address + " " + folder.DisplayName + ": " + items + " items, " +
                  subFolders.Count + " subfolders deleted");
        }

        internal Item BindItem(ItemId id)
        {
            var mailbox = Open("GetItem");
            var item = mailbox.Items.FirstOrDefault(i => i.UniqueId == id.UniqueId) ??
                       throw Fail("GetItem", mailbox.Address, ServiceError.ErrorItemNotFound);
            Trace("GetItem " + mailbox.Address + ": " + item.Get("ItemClass"));
            return (Item) item.Copy(this);
        }

        internal void UpdateItem(Item item)
        {
            var mailbox = Open("UpdateItem");
            var index = mailbox.Items.FindIndex(i => i.UniqueId == item.UniqueId);
            if (index < 0)
            {
                throw Fail("UpdateItem", mailbox.Address, ServiceError.ErrorItemNotFound);
            }
            mailbox.Items[index] = (Item) item.Copy(null);
            Trace("UpdateItem " + mailbox.Address + ": " + item.Get("DisplayName"));
        }

        internal void DeleteItem(ItemId id)
        {
            var mailbox = Open("DeleteItem");
            if (mailbox.Items.RemoveAll(i => i.UniqueId == id.UniqueId) == 0)
            {
                throw Fail("DeleteItem", mailbox.Address, ServiceError.ErrorItemNotFound);
            }
            Trace("DeleteItem " + mailbox.Address + ": 1 deleted");
        }

        /// <summary>
        /// The acting mailbox: the impersonated user, else the one autodiscover found. A mailbox
        /// is made on first use.
        /// </summary>
        private Mailbox Open(string operation)
        {
            // Any well-formed address gets a new mailbox on first use. A real server answers
            // ErrorNonExistentMailbox for an address it does not know.
            var address = ImpersonatedUserId != null ? ImpersonatedUserId.Address : _discoveredAddress;
            if (!IsSmtpAddress(address))
            {
                throw Fail(operation, address, ServiceError.ErrorNonExistentMailbox);
            }
            lock (Mailboxes)
            {
                Mailbox mailbox;
                if (!Mailboxes.TryGetValue(address, out mailbox))
                {
                    Mailboxes[address] = mailbox = new Mailbox(address);
                }
                return mailbox;
            }
        }

        private Folder FolderIn(Mailbox mailbox, FolderId id, string operation)
        {
            return mailbox.Folder(id) ?? throw Fail(operation, mailbox.Address, ServiceError.ErrorFolderNotFound);
        }

        private Exception Fail(string operation, string address, ServiceError error)
        {
            Trace(operation + " " + address + ": " + error);
            return new ServiceResponseException(error, operation + " failed for " + address + ": " + error);
        }

        /// <summary>
        /// Writes one plain text line under the EwsResponse type, and only when that flag is set.
        /// The real library traces the XML of requests and responses for each enabled flag.
        /// </summary>
        private void Trace(string line)
        {
            if (TraceEnabled && TraceListener != null && (TraceFlags & TraceFlags.EwsResponse) != 0)
            {
                TraceListener.Trace("EwsResponse", line);
            }
        }

        private static bool IsSmtpAddress(string address)
        {
            return address != null && Regex.IsMatch(address, @"^[^@\s]+@[^@\s]+$");
        }
    }

    /// <summary>
    /// One user's mailbox: the folders root > Contacts > Quick Contacts, the folders made below
    /// them, and the items, each knowing the id of its folder.
    /// </summary>
    internal class Mailbox
    {
        internal readonly string Address;
        internal readonly List<Folder> Folders = new List<Folder>();
        internal readonly List<Item> Items = new List<Item>();
        private readonly Dictionary<WellKnownFolderName, string> _wellKnownIds = new Dictionary<WellKnownFolderName, string>();

        internal Mailbox(string address)
        {
            Address = address;
            string parentId = null;
            // A new mailbox holds only these three folders. Any other well-known name throws
            // KeyNotFoundException in Folder, where a real server would resolve it.
            foreach (var name in new[] {WellKnownFolderName.MsgFolderRoot, WellKnownFolderName.Contacts, WellKnownFolderName.QuickContacts})
            {
                var displayName = name == WellKnownFolderName.MsgFolderRoot ? "Top of Information Store"
                    : name == WellKnownFolderName.Contacts ? "Contacts" : "Quick Contacts";
                parentId = _wellKnownIds[name] = Store(new Folder(null) {DisplayName = displayName}, parentId, Folders).UniqueId;
            }
        }

        /// <summary>
        /// Gives the source a new id and keeps a copy of it under the parent folder.
        /// </summary>
        internal T Store<T>(T source, string parentId, List<T> list) where T : ServiceObject
        {
            source.UniqueId = Guid.NewGuid().ToString("N");
            var stored = (T) source.Copy(null);
            stored.ParentId = parentId;
            list.Add(stored);
            return stored;
        }

        internal Folder Folder(FolderId id)
        {
            var uniqueId = id.UniqueId ?? _wellKnownIds[id.Name];
            return Folders.FirstOrDefault(f => f.UniqueId == uniqueId);
        }

        internal IEnumerable<Folder> Below(string parentId, bool deep)
        {
            foreach (var child in Folders.Where(f => f.ParentId == parentId).ToList())
            {
                yield return child;
                if (!deep)
                {
                    continue;
                }
                foreach (var descendant in Below(child.UniqueId, true))
                {
                    yield return descendant;
                }
            }
        }
    }
}
