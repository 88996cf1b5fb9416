using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using FenvoDor;
using Microsoft.Exchange.WebServices.Data;
using ProgressUpdateControl;
using Xunit;

// ExchangeConnection keeps one static service that each job re-points at its users.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenvoDor.Tests
{
    /// <summary>
    /// Starts each job behind the licence check, as a dialog's worker would, and reads the
    /// stand-in mailbox store back through its own API.
    /// </summary>
    internal static class TestSupport
    {
        public const string HiddenFolderName = "{A9E2BC46-B3A0-4243-B315-60D991004455}";

        public static readonly DoWorkEventArgs Args = new DoWorkEventArgs(null);

        /// <summary>
        /// A worker wired like the dialogs, a fresh folder, the connection and Common; then the
        /// adapters' licensed count, set by this test's own reflection.
        /// </summary>
        public static BackgroundWorker BeginBehindLicence(out string dir)
        {
            var worker = new BackgroundWorker {WorkerReportsProgress = true, WorkerSupportsCancellation = true};
            worker.ProgressChanged += (sender, e) => Msg.Process((Msg) e.UserState);
            dir = Path.Combine(Path.GetTempPath(), "fenvodor-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Assert.True(ExchangeConnection.CheckConnection());
            Assert.True(FileFormatAdapter.Common(worker, Args, dir));
            typeof(FileFormatAdapter).GetField("_licensedUsers", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, 10);
            return worker;
        }

        public static string Address(string name)
        {
            return name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
        }

        /// <summary>
        /// An ST buddy-list export; each group is "name:member,member", or "name:" for none.
        /// </summary>
        public static void WriteExport(string path, string email, string status, params string[] groups)
        {
            var groupXml = groups.Select(g => g.Split(':')).Select(g =>
                "<Group><GroupName>" + g[0] + "</GroupName><GroupType>Private</GroupType>" +
                string.Concat(g[1].Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries).Select(m =>
                    "<User><UserEmailAddress>" + m + "</UserEmailAddress><UserType>0</UserType><UserSTUserID>" + m +
                    "</UserSTUserID></User>")) + "</Group>");
            File.WriteAllText(path,
                "<BuddyListExport><requestStatus>" + status + "</requestStatus><Name>User</Name><UserEmailAddress>" + email +
                "</UserEmailAddress><STUserID>" + email + "</STUserID><DateExported>2020-01-02</DateExported><Groups>" +
                string.Concat(groupXml) + "</Groups></BuddyListExport>");
        }

        public static ExchangeService Mailbox(string address)
        {
            return new ExchangeService(ExchangeVersion.Exchange2013_SP1)
            {
                ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, address)
            };
        }

        public static List<Item> Items(ExchangeService mailbox, FolderId folder)
        {
            return mailbox.FindItems(folder, new ItemView(100)).Items;
        }

        public static Folder HiddenFolder(ExchangeService mailbox)
        {
            return mailbox.FindFolders(WellKnownFolderName.Contacts,
                new SearchFilter.IsEqualTo(FolderSchema.DisplayName, HiddenFolderName),
                new FolderView(1) {Traversal = FolderTraversal.Deep}).FirstOrDefault();
        }

        /// <summary>
        /// Group name and member count of each group, and the address of each contact, in a folder.
        /// </summary>
        public static string Contents(ExchangeService mailbox, FolderId folder)
        {
            return string.Join(" ", Items(mailbox, folder).Select(i =>
                i is ContactGroup g ? g.DisplayName + "(" + g.Members.Count + ")"
                    : ((Contact) i).EmailAddresses[EmailAddressKey.EmailAddress1].Address));
        }
    }
}
