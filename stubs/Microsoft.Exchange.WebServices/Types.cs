// Stand-in for the EWS client library and the Exchange server behind it. This file holds the
// plain types the callers name: settings, ids, property definitions, views, filters, responses
// and errors. The server's work is in ExchangeService.cs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);
}

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion
    {
        Exchange2007_SP1 = 0,
        Exchange2010 = 1,
        Exchange2010_SP1 = 2,
        Exchange2010_SP2 = 3,
        Exchange2013 = 4,
        Exchange2013_SP1 = 5
    }

    [Flags]
    public enum TraceFlags
    {
        None = 0,
        EwsResponse = 1
    }

    public enum ConnectingIdType { SmtpAddress }
    public enum BasePropertySet { IdOnly }
    public enum MapiPropertyType { Boolean }
    public enum FolderTraversal { Shallow, Deep }
    public enum LogicalOperator { And, Or }
    public enum WellKnownFolderName { MsgFolderRoot, Contacts, QuickContacts }
    public enum EmailAddressKey { EmailAddress1 }
    public enum ImAddressKey { ImAddress1 }
    public enum ServiceResult { Success, Error }
    public enum ConflictResolutionMode { AlwaysOverwrite }
    public enum DeleteMode { SoftDelete }
    public enum MessageDisposition { SaveOnly }
    public enum SendInvitationsMode { SendToNone }

    public enum ServiceError
    {
        NoError,
        ErrorInvalidPropertyValue,
        ErrorNonExistentMailbox,
        ErrorItemNotFound,
        ErrorFolderNotFound
    }

    public interface ITraceListener
    {
        void Trace(string traceType, string traceMessage);
    }

    public class WebCredentials
    {
        /// <summary>
        /// Both arguments are dropped, unlike the library, whose credentials carry the user name
        /// and password into each request.
        /// </summary>
        public WebCredentials(string username, string password)
        {
        }
    }

    public class ImpersonatedUserId
    {
        internal readonly string Address;

        /// <summary>
        /// The id type is ignored and the id is kept as an address, whereas the library sends the
        /// type so the server knows how to read the id.
        /// </summary>
        public ImpersonatedUserId(ConnectingIdType idType, string id)
        {
            Address = id;
        }
    }

    public class FolderId
    {
        internal readonly string UniqueId;
        internal readonly WellKnownFolderName Name;

        internal FolderId(string uniqueId, WellKnownFolderName name = WellKnownFolderName.MsgFolderRoot)
        {
            UniqueId = uniqueId;
            Name = name;
        }

        public static implicit operator FolderId(WellKnownFolderName name)
        {
            return new FolderId(null, name);
        }
    }

    public class ItemId
    {
        public ItemId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        public string UniqueId { get; }
    }

    /// <summary>
    /// A property is known by its name in the stored object's property bag.
    /// </summary>
    public abstract class PropertyDefinitionBase
    {
        internal string Name;
    }

    public class PropertyDefinition : PropertyDefinitionBase
    {
        internal PropertyDefinition(string name)
        {
            Name = name;
        }
    }

    public class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        /// <summary>
        /// The MAPI type is dropped and the definition is known only by its tag, unlike the
        /// library, which keeps both and sends them to the server.
        /// </summary>
        public ExtendedPropertyDefinition(int tag, MapiPropertyType type)
        {
            Name = "Tag" + tag;
        }
    }

    public static class FolderSchema
    {
        public static readonly PropertyDefinition Id = new PropertyDefinition("Id");
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition("DisplayName");
    }

    public static class ItemSchema
    {
        public static readonly PropertyDefinition ItemClass = new PropertyDefinition("ItemClass");
    }

    public static class ContactGroupSchema
    {
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition("DisplayName");
    }

    public static class ContactSchema
    {
        public static readonly PropertyDefinition EmailAddress1 = new PropertyDefinition("EmailAddress1");
    }

    /// <summary>
    /// The store always loads whole objects, so the set only has to be accepted.
    /// </summary>
    public class PropertySet
    {
        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] properties)
        {
        }

        public PropertySet(params PropertyDefinitionBase[] properties)
        {
        }
    }

    public class FolderView
    {
        internal readonly int PageSize;

        public FolderView(int pageSize)
        {
            PageSize = pageSize;
        }

        public PropertySet PropertySet { get; set; }
        public FolderTraversal Traversal { get; set; }
    }

    public class ItemView
    {
        internal readonly int PageSize;

        public ItemView(int pageSize)
        {
            PageSize = pageSize;
        }

        public PropertySet PropertySet { get; set; }
    }

    public abstract class SearchFilter
    {
        internal abstract bool Matches(ServiceObject target);

        public class IsEqualTo : SearchFilter
        {
            private readonly PropertyDefinitionBase _property;
            private readonly object _value;

            public IsEqualTo(PropertyDefinitionBase property, object value)
            {
                _property = property;
                _value = value;
            }

            internal override bool Matches(ServiceObject target)
            {
                return Equals(target.Get(_property.Name), _value);
            }
        }

        public class SearchFilterCollection : SearchFilter
        {
            private readonly LogicalOperator _operator;
            private readonly List<SearchFilter> _filters;

            public SearchFilterCollection(LogicalOperator logicalOperator, params SearchFilter[] searchFilters)
            {
                _operator = logicalOperator;
                _filters = searchFilters.ToList();
            }

            public void Add(SearchFilter searchFilter)
            {
                _filters.Add(searchFilter);
            }

            internal override bool Matches(ServiceObject target)
            {
                return _operator == LogicalOperator.And
                    ? _filters.All(f => f.Matches(target))
                    : _filters.Any(f => f.Matches(target));
            }
        }
    }

    public class FindFoldersResults : List<Folder>
    {
        internal FindFoldersResults(IEnumerable<Folder> folders) : base(folders)
        {
        }
    }

    /// <summary>
    /// Only the items are kept here, while the library's results also report the total count and
    /// whether more items remain beyond the page.
    /// </summary>
    public class FindItemsResults<TItem> : IEnumerable<TItem> where TItem : Item
    {
        internal FindItemsResults(IEnumerable<TItem> items)
        {
            Items = items.ToList();
        }

        public List<TItem> Items { get; }

        public IEnumerator<TItem> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ServiceResponse
    {
        internal ServiceResponse(ServiceError errorCode = ServiceError.NoError, string errorMessage = "")
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

        public ServiceResult Result => ErrorCode == ServiceError.NoError ? ServiceResult.Success : ServiceResult.Error;
        public ServiceError ErrorCode { get; }
        public string ErrorMessage { get; }
    }

    public class ServiceResponseCollection<TResponse> : List<TResponse> where TResponse : ServiceResponse
    {
        public ServiceResult OverallResult =>
            this.All(r => r.Result == ServiceResult.Success) ? ServiceResult.Success : ServiceResult.Error;
    }

    /// <summary>
    /// A request that did not reach the server. The in-process store is always reached, so the
    /// stand-in never throws it.
    /// </summary>
    public class ServiceRequestException : Exception
    {
    }

    public class ServiceResponseException : Exception
    {
        internal ServiceResponseException(ServiceError errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public ServiceError ErrorCode { get; }
    }

    public class AutodiscoverLocalException : Exception
    {
        internal AutodiscoverLocalException(string message) : base(message)
        {
        }
    }
}
