using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using log4net;

namespace FenvoDor
{
    internal class ExchangeConnection
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static string EwsMailbox;
        public static string Password;

        public static ExchangeVersion ExchangeVersion = ExchangeVersion.Exchange2013_SP1;

        private static ExchangeService _service;
        
        public static bool CheckConnection()
        {
            if (string.IsNullOrEmpty(ConfigurationManager.AppSettings["ExchangeVersion"]) ||
                string.IsNullOrEmpty(ConfigurationManager.AppSettings["EwsPassword"]) ||
                string.IsNullOrEmpty(ConfigurationManager.AppSettings["EwsMailbox"]))
            {
                Log.Error(
                    "Could not find Exchange credentials in app settings. Please check that EWS settings are saved.");
                return false;
            }

            var ewsVersion = (ExchangeVersion) Int32.Parse(ConfigurationManager.AppSettings["ExchangeVersion"]);
            var ewsMailbox = ConfigurationManager.AppSettings["EwsMailbox"];
            var encodedPass = ConfigurationManager.AppSettings["EwsPassword"];
            // The password is stored Base64-encoded UTF-8. A malformed value, like a non-numeric
            // ExchangeVersion, throws out of this method because nothing here catches it.
            var rawPass = Encoding.UTF8.GetString(Convert.FromBase64String(encodedPass));

            // A connection is reused only when the version, mailbox and decoded password all match
            // the last attempt. Any change in the app settings forces a fresh autodiscover.
            if (_service != null && ewsVersion.Equals(ExchangeVersion) && rawPass.Equals(Password) &&
                ewsMailbox.Equals(EwsMailbox))
            {
                return true;
            }

            // These are stored before connecting, so after a failure they already match. The retry
            // still happens because _service was cleared.
            ExchangeVersion = ewsVersion;
            EwsMailbox = ewsMailbox;
            Password = rawPass;

            bool connected = ConnectToExchange();

            if (connected)
            {
                Log.Debug("Success connecting to Exchange. EWS mailbox discovered and authenticated.");
                return true;
            }

            Log.Error("EWS mailbox failed to discover and authenticate.");
            return false;
        }

        private static bool ConnectToExchange()
        {
            try
            {
                // This callback is process-wide and applies to every HTTPS request the process
                // makes, not only to EWS.
                ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;

                Log.DebugFormat("Connecting to exchange version {0}", ExchangeVersion);

                _service = new ExchangeService(ExchangeVersion)
                    {
                        Credentials = new WebCredentials(EwsMailbox, Password),
                        TraceListener = new TraceListener(),
                        TraceFlags = TraceFlags.EwsResponse,
                        TraceEnabled = true
                    };

                Log.DebugFormat("Connecting to {0} mailbox using autodiscover", EwsMailbox);

                _service.AutodiscoverUrl(EwsMailbox, RedirectionUrlValidationCallback);

                Log.Debug("Success connecting to exchange");
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Unable to connect to EWS " + e.TargetSite.Name, e);
                // Clearing the service makes the next CheckConnection attempt reconnect instead of
                // reusing it.
                _service = null;
                return false;
            }
        }

        private static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            var result = false;

            var redirectionUri = new Uri(redirectionUrl);

            // Autodiscover is allowed to follow only https redirections; any other scheme is
            // refused.
            if (redirectionUri.Scheme == "https")
            {
                result = true;
            }

            return result;
        }

        private static bool CertificateValidationCallBack(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }
            
            // Chain errors are accepted only when no individual chain status reports a problem.
            // Name mismatches and a missing certificate always fall through to false.
            if ((sslPolicyErrors & System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) != 0)
            {
                if (chain != null && chain.ChainStatus != null)
                {
                    foreach (X509ChainStatus status in chain.ChainStatus)
                    {
                        if (status.Status != X509ChainStatusFlags.NoError)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies each buddy-list group into both Quick Contacts and the hidden contact-list
        /// folder, creating that folder if absent. Returns Success, or Partial on cancellation or
        /// any group failure.
        /// </summary>
        public static ConversionResult UploadBuddyList(BackgroundWorker worker, DoWorkEventArgs e, User user)
        {
            var result = ConversionResult.Success;
            DateTime Start = DateTime.Now;

            // The single static service is re-pointed at each user in turn, so calls for two users
            // must not overlap. The anchor header is replaced rather than added twice, because
            // adding an existing key throws.
            _service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, user.Email);
            if (!_service.HttpHeaders.ContainsKey("X-AnchorMailbox"))
            {
                _service.HttpHeaders.Add("X-AnchorMailbox", user.Email);
            }
            else
            {
                _service.HttpHeaders["X-AnchorMailbox"] = user.Email;
            }
            DateTime End = DateTime.Now;
            Log.DebugFormat("Impersonating {0} timespan: {1}", user.Email, (End - Start));

            var propsetLite = new PropertySet(BasePropertySet.IdOnly);

            // Bind to the QuickContacts folder using the well known folder name alias.
            Start = DateTime.Now;
            var quickContactsFolder = Folder.Bind(_service, WellKnownFolderName.QuickContacts, propsetLite);
            End = DateTime.Now;
            Log.DebugFormat("Binding to QuickContacts folder {0} timespan: {1}", user.Email, (End - Start));

            var IsHiddenDl = new ExtendedPropertyDefinition(4340, MapiPropertyType.Boolean);

            var contactFolderView = new FolderView(1)
                {
                    PropertySet = new PropertySet(FolderSchema.Id),
                    Traversal = FolderTraversal.Deep
                };

            var searchFilterFolderClass = new SearchFilter.IsEqualTo(IsHiddenDl, true);
            var searchFilterHiddenFolderName = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, "{A9E2BC46-B3A0-4243-B315-60D991004455}");

            var searchFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterFolderClass, searchFilterHiddenFolderName);

            Start = DateTime.Now;
            // Deep traversal under Contacts with a view of one, so only the first folder matching
            // both the flag and the name is used.
            var findFolderResults = _service.FindFolders(WellKnownFolderName.Contacts, searchFilter, contactFolderView);
            End = DateTime.Now;
            Log.DebugFormat("Finding hidden folder {0} timespan: {1}", user.Email, (End - Start));

            Folder HiddenFolder;
            // A just-created folder is empty, so searching it for groups is skipped.
            var hiddenFolderCreated = false;

            if (findFolderResults.FirstOrDefault() != null)
            {
                Log.Debug("Hidden folder found");
                HiddenFolder = findFolderResults.FirstOrDefault();
            }
            else
            {
                Log.Debug("Hidden folder not found, creating folder in Contacts");
                HiddenFolder = new Folder(_service);
                HiddenFolder.SetExtendedProperty(IsHiddenDl, true);
                HiddenFolder.FolderClass = "IPF.Contact.MOC.ImContactList";
                HiddenFolder.DisplayName = "{A9E2BC46-B3A0-4243-B315-60D991004455}";
                HiddenFolder.Save(WellKnownFolderName.Contacts);
                Log.Debug("Hidden folder created");

                hiddenFolderCreated = true;
            }

            foreach (Group group in user.BuddyList)
            {
                // Cancelling returns Partial; groups and contacts already saved for earlier groups
                // stay in the mailbox.
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return ConversionResult.Partial;
                }

                try
                {
                    Log.InfoFormat("Group: {0}", group.GroupName);

                    var view = new ItemView(1);

                    var classSearch = new SearchFilter.IsEqualTo(ItemSchema.ItemClass, "IPM.DistList");
                    var groupName = new SearchFilter.IsEqualTo(ContactGroupSchema.DisplayName, group.GroupName);

                    var searchFilterCollection = new SearchFilter.SearchFilterCollection(LogicalOperator.And);
                    searchFilterCollection.Add(classSearch);
                    searchFilterCollection.Add(groupName);

                    ContactGroup hiddenGroup;
                    var hiddenGroupExisted = false;
                    if (!hiddenFolderCreated)
                    {
                        Start = DateTime.Now;
                        var foundHiddenItems = _service.FindItems(HiddenFolder.Id, searchFilterCollection, view);
                        End = DateTime.Now;
                        Log.DebugFormat("Finding group {0} in hidden folder timespan: {1}", group.GroupName, (End - Start));

                        // With a view of one, this count is at most one. When several groups share
                        // the name, the first returned is updated.
                        if (foundHiddenItems.Items.Count == 1)
                        {
                            hiddenGroupExisted = true;
                            hiddenGroup = (ContactGroup) foundHiddenItems.Items.FirstOrDefault();
                        }
                        else
                        {
                            hiddenGroup = new ContactGroup(_service) {DisplayName = group.GroupName};
                        }
                    }
                    else
                    {
                        hiddenGroup = new ContactGroup(_service) { DisplayName = group.GroupName };
                    }

                    Start = DateTime.Now;
                    var foundQcItems = _service.FindItems(quickContactsFolder.Id, searchFilterCollection, view);
                    End = DateTime.Now;
                    Log.DebugFormat("Finding group {0} in QuickContacts timespan: {1}", group.GroupName, (End - Start));

                    ContactGroup quickContactsGroup;
                    var quickContactsGroupAlreadyExists = false;

                    if (foundQcItems.Items.Count == 1)
                    {
                        quickContactsGroupAlreadyExists = true;
                        quickContactsGroup = (ContactGroup)foundQcItems.Items.FirstOrDefault();
                    }
                    else
                    {
                        quickContactsGroup = new ContactGroup(_service) { DisplayName = group.GroupName };
                    }

                    var members = new List<GroupMember>();
                    var unsavedContacts = new List<Contact>();

                    foreach (BuddyEntry bentry in group.GroupUsers)
                    {
                        // Cancelling here leaves this group unsaved, but earlier groups stay
                        // saved.
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            return ConversionResult.Partial;
                        }

                        try
                        {
                            Log.InfoFormat("Buddy list entry: {0}", bentry.Email);

                            worker.ReportProgress(0, new ProgressUpdateControl.Msg { CurrentContact = bentry.Email });

                            var item = new Contact(_service) { EmailAddresses = { [EmailAddressKey.EmailAddress1] = bentry.Email }, ImAddresses = {[ImAddressKey.ImAddress1] = bentry.Email} };
                            unsavedContacts.Add(item);

                            worker.ReportProgress(0, new ProgressUpdateControl.Msg { ContactFinished = bentry.Email });
                        }
                        catch (Exception ex)
                        {
                            // A failing entry is logged and skipped so the rest of the group is
                            // still processed.
                            Log.DebugFormat("Failed at creating contact [stid: " + bentry.STID + ", email:" + bentry.Email + "] for user " + user.Name);
                            Log.Error("Exception in " + ex.TargetSite.Name, ex);
                        }
                    }

                    // Contacts are created in Quick Contacts before the groups are saved, so the
                    // group members refer to contacts that already exist there.
                    AttemptSavingContactsAsBatch(quickContactsFolder, unsavedContacts);

                    // Members are built only from contacts still in the list after the batch save.
                    // Contacts rejected for another error code are still included here.
                    members.AddRange(unsavedContacts.Select(c => new GroupMember(c, EmailAddressKey.EmailAddress1)).ToList());
                    quickContactsGroup.Members.AddRange(members);
                    hiddenGroup.Members.AddRange(members);
                    
                    // The hidden folder is saved before Quick Contacts. If that step throws, the
                    // Quick Contacts group for this name is not written.
                    if (hiddenGroupExisted)
                    {
                        Start = DateTime.Now;
                        // AlwaysOverwrite keeps the appended members even if the item changed on
                        // the server since it was found.
                        hiddenGroup.Update(ConflictResolutionMode.AlwaysOverwrite);
                        End = DateTime.Now;
                        Log.DebugFormat("Updating group {0} in hidden folder timespan: {1}", group.GroupName, (End - Start));
                    }
                    else
                    {
                        Start = DateTime.Now;
                        hiddenGroup.Save(HiddenFolder.Id);
                        End = DateTime.Now;
                        Log.DebugFormat("Creating group {0} in hidden folder timespan: {1}", group.GroupName, (End - Start));
                    }

                    if (quickContactsGroupAlreadyExists)
                    {
                        Start = DateTime.Now;
                        quickContactsGroup.Update(ConflictResolutionMode.AlwaysOverwrite);
                        End = DateTime.Now;
                        Log.DebugFormat("Updating group {0} in QuickContacts timespan: {1}", group.GroupName, (End - Start));
                    }
                    else
                    {
                        Start = DateTime.Now;
                        quickContactsGroup.Save(quickContactsFolder.Id);
                        End = DateTime.Now;
                        Log.DebugFormat("Creating group {0} in QuickContacts timespan: {1}", group.GroupName, (End - Start));
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Exception in " + ex.TargetSite.Name, ex);
                    Log.Fatal("Could not create group " + group.GroupName);
                    result = ConversionResult.Partial;
                }  
            }

            return result;
        }

        /// <summary>
        /// Creates the contacts in one call. On failure, contacts rejected for invalid property
        /// values are saved again as a second batch. On return, the list holds only the contacts to
        /// be used as group members.
        /// </summary>
        private static void AttemptSavingContactsAsBatch(Folder quickContactsFolder, List<Contact> unsavedContacts)
        {
            // Creating items from an empty collection throws, so a group with no contacts is
            // saved without this call.
            if (!unsavedContacts.Any())
            {
                return;
            }

            DateTime Start = DateTime.Now;
            ServiceResponseCollection<ServiceResponse> responses = _service.CreateItems(unsavedContacts, quickContactsFolder.Id, null,
                                                                          null);
            DateTime End = DateTime.Now;
            Log.DebugFormat("Saving contacts in Quick Contacts timespan: {0}", (End - Start));
            if (responses.OverallResult == ServiceResult.Success)
            {
                Log.Debug("Contacts saved to Quick Contacts successfully");
                return;
            }

            // Only ErrorInvalidPropertyValue responses are retried; other failures are logged and
            // their contacts stay in the list.
            var tryAddAgain = new List<Contact>();
            var contactIndex = 1;
            foreach (var response in responses)
            {
                Log.ErrorFormat(
                    "Result (contact {0}), {1}\nError Code: {2}\nError Message: {3}",
                    contactIndex, response.Result, response.ErrorCode, response.ErrorMessage);

                if (response.ErrorCode == ServiceError.ErrorInvalidPropertyValue)
                {
                    // Removing a contact shifts every later one down by one, so the response index
                    // is corrected by the number already moved. For example, with five responses
                    // where 2 and 4 fail: response 2 takes index 1; response 4 takes 4 - 1 - 1 =
                    // 2, which is the original fourth contact.
                    var invalidContact = unsavedContacts.ElementAt(contactIndex - 1 - tryAddAgain.Count);
                    tryAddAgain.Add(invalidContact);
                    unsavedContacts.Remove(invalidContact);
                }

                contactIndex++;
            }

            if (!tryAddAgain.Any())
            {
                return;
            }

            Start = DateTime.Now;
            responses = _service.CreateItems(tryAddAgain, quickContactsFolder.Id, null,
                                             null);
            End = DateTime.Now;
            Log.DebugFormat("Retry saving failed contacts in Quick Contacts timespan: {0}", (End - Start));
            if (responses.OverallResult == ServiceResult.Success)
            {
                Log.Debug("Retry saving contacts to Quick Contacts was successfull");

                // Retried contacts go back in at the end, so group members are no longer in
                // buddy-list order. If the retry fails, they stay out of the list and never become
                // group members.
                unsavedContacts.AddRange(tryAddAgain);
            }
            else
            {
                contactIndex = 1;
                foreach (var response in responses)
                {
                    Log.ErrorFormat(
                        "Result on retry (contact {0}), {1}\nError Code: {2}\nError Message: {3}",
                        contactIndex, response.Result, response.ErrorCode, response.ErrorMessage);
                    contactIndex++;
                }
            }
        }

        public static bool DeleteBuddyList(string user)
        {
            DateTime Start = DateTime.Now;
            _service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, user);

            if (!_service.HttpHeaders.ContainsKey("X-AnchorMailbox"))
            {
                _service.HttpHeaders.Add("X-AnchorMailbox", user);
            }
            else
            {
                _service.HttpHeaders["X-AnchorMailbox"] = user;
            }

            DateTime End = DateTime.Now;
            Log.DebugFormat("Impersonating {0} timespan: {1}", user, (End - Start));

            var propsetLite = new PropertySet(BasePropertySet.IdOnly);

            // Bind to the QuickContacts folder using the well known folder name alias.
            Start = DateTime.Now;
            var quickContactsFolder = Folder.Bind(_service, WellKnownFolderName.QuickContacts, propsetLite);
            End = DateTime.Now;
            Log.DebugFormat("Binding to QuickContacts folder {0} timespan: {1}", user, (End - Start));

            var IsHiddenDl = new ExtendedPropertyDefinition(4340, MapiPropertyType.Boolean);

            var contactFolderView = new FolderView(1)
            {
                PropertySet = new PropertySet(IsHiddenDl, FolderSchema.DisplayName, FolderSchema.Id),
                Traversal = FolderTraversal.Deep
            };

            var searchFilterFolderClass = new SearchFilter.IsEqualTo(IsHiddenDl, true);
            var searchFilterHiddenFolderName = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, "{A9E2BC46-B3A0-4243-B315-60D991004455}");

            var searchFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterFolderClass, searchFilterHiddenFolderName);

            Start = DateTime.Now;
            // Here the search starts at the mailbox root with deep traversal, so the folder is
            // found wherever it sits.
            var findFolderResults = _service.FindFolders(WellKnownFolderName.MsgFolderRoot, searchFilter, contactFolderView);
            End = DateTime.Now;
            Log.DebugFormat("Finding hidden folder {0} timespan: {1}", user, (End - Start));

            // Nothing is emptied unless the hidden folder exists; in that case the method returns
            // false.
            if (findFolderResults.FirstOrDefault() != null)
            {
                var HiddenFolder = findFolderResults.FirstOrDefault();

                try
                {
                    SoftDeleteFolder(quickContactsFolder, "Quick Contacts", user);
                }
                catch (Exception e)
                {
                    // Only request failures get one retry after 30 seconds. Other exceptions, and
                    // an exception from the retry, propagate to the caller.
                    if (e is ServiceRequestException)
                    {
                        Log.Error("Exception " + e.Message, e);
                        Log.Debug("Waiting 30 seconds before retrying");
                        Thread.Sleep(30000);
                        SoftDeleteFolder(quickContactsFolder, "Quick Contacts", user);
                    }
                    else
                    {
                        throw;
                    }
                }

                try
                {
                    SoftDeleteFolder(HiddenFolder, "hidden", user);
                }
                catch (Exception e)
                {
                    if (e is ServiceRequestException)
                    {
                        Log.Error("Exception " + e.Message, e);
                        Log.Debug("Waiting 30 seconds before retrying");
                        Thread.Sleep(30000);
                        SoftDeleteFolder(HiddenFolder, "hidden", user);
                    }
                    else
                    {
                        throw;
                    }
                }

                // True is returned once both folders are emptied.
                return true;
            }

            Log.Error("Hidden folder was not found for " + user);

            return false;
        }

        private static void SoftDeleteFolder(Folder folder, string folderName, string user)
        {
            DateTime Start = DateTime.Now;
            // Soft delete with subfolders included, so groups, contacts and any child folders are
            // removed.
            folder.Empty(DeleteMode.SoftDelete, true); //remove the groups
            DateTime End = DateTime.Now;
            Log.DebugFormat("Emptying {0} folder {1} timespan: {2}", folderName, user, (End - Start));
        }
        
        public static bool DeleteContact(string user, BuddyEntry contactToRemove)
        {
            _service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, user);
            _service.HttpHeaders["X-AnchorMailbox"] = user;

            // Only the first User.MaxContactCount items of the Contacts folder itself are checked;
            // subfolders are not searched.
            var view = new ItemView(User.MaxContactCount);
            view.PropertySet = new PropertySet(BasePropertySet.IdOnly, ContactSchema.EmailAddress1);

            FindItemsResults<Item> contacts = _service.FindItems(WellKnownFolderName.Contacts, view);
            foreach (Item item in contacts)
            {
                var contact = item as Contact;

                if (contact != null && contact.EmailAddresses.Contains(EmailAddressKey.EmailAddress1))
                {
                    // The comparison is exact and case-sensitive, and only the first matching
                    // contact is deleted.
                    if (contact.EmailAddresses[EmailAddressKey.EmailAddress1].Address.Equals(contactToRemove.Email))
                    {
                        // The contact is bound again by its id before the delete.
                        var contactId = new ItemId(contact.Id.UniqueId);
                        var actualContact = Contact.Bind(_service, contactId);
                        actualContact.Delete(DeleteMode.SoftDelete);

                        return true;
                    }
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Writes every traced EWS response to the debug log. The service enables only response
    /// tracing.
    /// </summary>
    class TraceListener : ITraceListener
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public void Trace(string traceType, string traceMessage)
        {
            Log.DebugFormat("EWS response: {0}", traceMessage);
        }
    }
}
