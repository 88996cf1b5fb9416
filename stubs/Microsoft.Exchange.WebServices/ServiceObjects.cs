// Stand-in for the EWS client library and the Exchange server behind it. This file holds the
// folders and items: what a caller holds is a copy, and it reaches the store only through Save,
// Update, Delete, Empty or ExchangeService.CreateItems.
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class ServiceObject
    {
        internal ExchangeService Service;
        internal string UniqueId;
        internal string ParentId;
        internal Dictionary<string, object> Properties = new Dictionary<string, object>();

        internal object Get(string name)
        {
            object value;
            return Properties.TryGetValue(name, out value) ? value : null;
        }

        internal virtual ServiceObject Copy(ExchangeService service)
        {
            var copy = (ServiceObject) MemberwiseClone();
            copy.Service = service;
            copy.Properties = new Dictionary<string, object>(Properties);
            return copy;
        }
    }

    public class Folder : ServiceObject
    {
        public Folder(ExchangeService service)
        {
            Service = service;
        }

        public FolderId Id => UniqueId == null ? null : new FolderId(UniqueId);

        public string DisplayName
        {
            get { return (string) Get("DisplayName"); }
            set { Properties["DisplayName"] = value; }
        }

        public string FolderClass
        {
            get { return (string) Get("FolderClass"); }
            set { Properties["FolderClass"] = value; }
        }

        public void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value)
        {
            Properties[extendedPropertyDefinition.Name] = value;
        }

        /// <summary>
        /// The property set is ignored and the whole stored object comes back, unlike the library,
        /// which loads only the requested properties.
        /// </summary>
        public static Folder Bind(ExchangeService service, FolderId id, PropertySet propertySet)
        {
            return service.BindFolder(id);
        }

        public void Save(FolderId parentFolderId)
        {
            Service.SaveFolder(this, parentFolderId);
        }

        /// <summary>
        /// deleteMode is ignored in this stub, while the library uses it to choose how the emptied
        /// items are removed.
        /// </summary>
        public void Empty(DeleteMode deleteMode, bool deleteSubFolders)
        {
            Service.EmptyFolder(Id, deleteSubFolders);
        }
    }

    public abstract class Item : ServiceObject
    {
        internal Item(ExchangeService service, string itemClass)
        {
            Service = service;
            Properties["ItemClass"] = itemClass;
        }

        public ItemId Id => UniqueId == null ? null : new ItemId(UniqueId);

        public void Save(FolderId parentFolderId)
        {
            var response = Service.SaveItems("CreateItem", new[] {this}, parentFolderId)[0];
            if (response.Result == ServiceResult.Error)
            {
                throw new ServiceResponseException(response.ErrorCode, response.ErrorMessage);
            }
        }

        /// <summary>
        /// deleteMode is ignored here, while the library uses it to choose between soft, hard and
        /// moving to Deleted Items.
        /// </summary>
        public void Delete(DeleteMode deleteMode)
        {
            Service.DeleteItem(Id);
        }
    }

    public class Contact : Item
    {
        public Contact(ExchangeService service) : base(service, "IPM.Contact")
        {
        }

        public EmailAddressDictionary EmailAddresses { get; private set; } = new EmailAddressDictionary();
        public ImAddressDictionary ImAddresses { get; private set; } = new ImAddressDictionary();

        public static Contact Bind(ExchangeService service, ItemId id)
        {
            return (Contact) service.BindItem(id);
        }

        internal override ServiceObject Copy(ExchangeService service)
        {
            var copy = (Contact) base.Copy(service);
            copy.EmailAddresses = new EmailAddressDictionary();
            foreach (var entry in EmailAddresses)
            {
                copy.EmailAddresses[entry.Key] = entry.Value.Address;
            }
            copy.ImAddresses = new ImAddressDictionary();
            foreach (var entry in ImAddresses)
            {
                copy.ImAddresses[entry.Key] = entry.Value;
            }
            return copy;
        }
    }

    public class ContactGroup : Item
    {
        public ContactGroup(ExchangeService service) : base(service, "IPM.DistList")
        {
        }

        public string DisplayName
        {
            get { return (string) Get("DisplayName"); }
            set { Properties["DisplayName"] = value; }
        }

        public List<GroupMember> Members { get; private set; } = new List<GroupMember>();

        /// <summary>
        /// The conflict mode is ignored here, while the library sends it to the server to settle
        /// changes made since the group was loaded.
        /// </summary>
        public void Update(ConflictResolutionMode conflictResolutionMode)
        {
            Service.UpdateItem(this);
        }

        internal override ServiceObject Copy(ExchangeService service)
        {
            var copy = (ContactGroup) base.Copy(service);
            copy.Members = new List<GroupMember>(Members);
            return copy;
        }
    }

    /// <summary>
    /// A member keeps the id and address its contact had when the member was made.
    /// </summary>
    public class GroupMember
    {
        internal readonly string ContactId;
        internal readonly string Address;

        public GroupMember(Contact contact, EmailAddressKey emailAddressKey)
        {
            ContactId = contact.UniqueId;
            Address = contact.EmailAddresses[emailAddressKey].Address;
        }
    }

    public class EmailAddress
    {
        public string Address { get; set; }

        public static implicit operator EmailAddress(string address)
        {
            return new EmailAddress {Address = address};
        }
    }

    public class EmailAddressDictionary : Dictionary<EmailAddressKey, EmailAddress>
    {
        public bool Contains(EmailAddressKey key)
        {
            return ContainsKey(key);
        }
    }

    public class ImAddressDictionary : Dictionary<ImAddressKey, string>
    {
    }
}
