using System.IO;
using System.Linq;
using FenvoDor;
using Microsoft.Exchange.WebServices.Data;
using ProgressUpdateControl;
using Xunit;
using static FenvoDor.Tests.TestSupport;

namespace FenvoDor.Tests
{
    public class JobTests
    {
        [Fact]
        public void MigrateConvertsGoodExportsAndFailsTheRest()
        {
            var worker = BeginBehindLicence(out var dir);
            var ann = Address("ann");
            // Ann's export holds three lists: Team with two addresses, Friends with one and Empty
            // with none, which the checks below expect as groups of two, one and zero members.
            WriteExport(Path.Combine(dir, "ann.xml"), ann, "SUCCESS", "Team:bob@example.com,cy@example.com", "Friends:dee@example.com", "Empty:");
            WriteExport(Path.Combine(dir, "bad.xml"), Address("bad"), "FAILURE", "Team:bob@example.com");
            // The text "email not found" stands where the owner's address belongs, and this export
            // must go to Failures just as bad.xml does with its FAILURE status.
            WriteExport(Path.Combine(dir, "nomail.xml"), "email not found", "SUCCESS", "Team:bob@example.com");
            // noname.xml has a status but no address and no lists; the test does not check where
            // it goes, only the error count below.
            File.WriteAllText(Path.Combine(dir, "noname.xml"), "<BuddyListExport><requestStatus>SUCCESS</requestStatus></BuddyListExport>");

            FileFormatAdapter.XmlMigrate(worker, Args, dir);

            Assert.True(File.Exists(Path.Combine(dir, "Converted", "ann.xml")));
            Assert.True(File.Exists(Path.Combine(dir, "Failures", "bad.xml")));
            Assert.True(File.Exists(Path.Combine(dir, "Failures", "nomail.xml")));
            var mailbox = Mailbox(ann);
            // Each contact's address comes before the group that takes it, so bob and cy precede
            // Team(2), and the Empty list still becomes a group with no members.
            Assert.Equal("bob@example.com cy@example.com Team(2) dee@example.com Friends(1) Empty(0)",
                Contents(mailbox, WellKnownFolderName.QuickContacts));
            // The hidden folder holds only the three groups, in the same order.
            Assert.Equal("Team(2) Friends(1) Empty(0)", Contents(mailbox, HiddenFolder(mailbox).Id));
            // Exactly four Error elements are expected after this single run.
            Assert.Equal(4, ProgressUpdate.Errors.GetElementsByTagName("Error").Count);
        }

        [Fact]
        public void MigrateAgainAddsToTheExistingGroups()
        {
            var worker = BeginBehindLicence(out var dir);
            var eve = Address("eve");
            WriteExport(Path.Combine(dir, "first.xml"), eve, "SUCCESS", "Team:bob@example.com");
            FileFormatAdapter.XmlMigrate(worker, Args, dir);
            WriteExport(Path.Combine(dir, "second.xml"), eve, "SUCCESS", "Team:cy@example.com");
            FileFormatAdapter.XmlMigrate(worker, Args, dir);

            var mailbox = Mailbox(eve);
            // The second run adds cy to the Team group made by the first, so Team appears once
            // with two members, and cy, created after the group, is listed after it.
            Assert.Equal("bob@example.com Team(2) cy@example.com", Contents(mailbox, WellKnownFolderName.QuickContacts));
            // No second Team group is made in the hidden folder.
            Assert.Equal("Team(2)", Contents(mailbox, HiddenFolder(mailbox).Id));
        }

        [Fact]
        public void ContactsWithInvalidAddressesAreLeftOutOfTheGroup()
        {
            var worker = BeginBehindLicence(out var dir);
            var fay = Address("fay");
            // Of the three entries only bob's is a valid address: "bad one" and "null" are left
            // out, so Team gets one member and the export still counts as converted.
            WriteExport(Path.Combine(dir, "fay.xml"), fay, "SUCCESS", "Team:bad one,bob@example.com,null");

            FileFormatAdapter.XmlMigrate(worker, Args, dir);

            var mailbox = Mailbox(fay);
            Assert.Equal("bob@example.com Team(1)", Contents(mailbox, WellKnownFolderName.QuickContacts));
            Assert.True(File.Exists(Path.Combine(dir, "Converted", "fay.xml")));
        }

        [Fact]
        public void MigrateMovesAnExportOverTheContactLimitToOverN()
        {
            var worker = BeginBehindLicence(out var dir);
            // big has four groups of one contact and crowd has one group of four, so each reaches
            // four contacts, one above the limit of three that the over3 folder name shows; small
            // holds one.
            WriteExport(Path.Combine(dir, "big.xml"), Address("big"), "SUCCESS", "A:a@example.com", "B:b@example.com", "C:c@example.com", "D:d@example.com");
            WriteExport(Path.Combine(dir, "crowd.xml"), Address("crowd"), "SUCCESS", "A:a@example.com,b@example.com,c@example.com,d@example.com");
            WriteExport(Path.Combine(dir, "small.xml"), Address("small"), "SUCCESS", "A:a@example.com");

            FileFormatAdapter.XmlMigrate(worker, Args, dir);

            Assert.True(File.Exists(Path.Combine(dir, "over3", "big.xml")));
            Assert.True(File.Exists(Path.Combine(dir, "over3", "crowd.xml")));
            Assert.True(File.Exists(Path.Combine(dir, "Converted", "small.xml")));
        }

        [Fact]
        public void ClearEmptiesContactListsAndFailsUsersWithoutOne()
        {
            var worker = BeginBehindLicence(out var dir);
            var gil = Address("gil");
            WriteExport(Path.Combine(dir, "gil.xml"), gil, "SUCCESS", "Team:bob@example.com");
            FileFormatAdapter.XmlMigrate(worker, Args, dir);
            // Each row is a name and an address; hal never had a list migrated, and that sends
            // users.csv to Failures even though gil's contacts and groups are cleared.
            File.WriteAllLines(Path.Combine(dir, "users.csv"), new[] {"Gil," + gil, "Hal," + Address("hal")});

            FileFormatAdapter.CsvDeleteAll(worker, Args, Path.Combine(dir, "users.csv"), dir);

            var mailbox = Mailbox(gil);
            Assert.Empty(Items(mailbox, WellKnownFolderName.QuickContacts));
            Assert.Empty(Items(mailbox, HiddenFolder(mailbox).Id));
            Assert.True(File.Exists(Path.Combine(dir, "Failures", "users.csv")));
        }

        [Fact]
        public void CopyAppendsTheContactListToEachUser()
        {
            var worker = BeginBehindLicence(out var dir);
            var users = new[] {Address("ida"), Address("jon")};
            // The row without a group name puts solo in a group whose name is blank, shown as
            // "(1)". Both Team rows end up in one group even with solo's row between them.
            File.WriteAllLines(Path.Combine(dir, "list.csv"), new[] {"Team,bob@example.com", "solo@example.com", "Team,cy@example.com"});
            File.WriteAllLines(Path.Combine(dir, "users.csv"), users.Select(u => "User," + u));

            FileFormatAdapter.CsvAppend(worker, Args, Path.Combine(dir, "list.csv"), Path.Combine(dir, "users.csv"), dir);

            foreach (var user in users)
            {
                var mailbox = Mailbox(user);
                Assert.Equal("bob@example.com cy@example.com Team(2) solo@example.com (1)",
                    Contents(mailbox, WellKnownFolderName.QuickContacts));
                Assert.Equal("Team(2) (1)", Contents(mailbox, HiddenFolder(mailbox).Id));
            }
            Assert.True(File.Exists(Path.Combine(dir, "Converted", "users.csv")));
        }

        [Fact]
        public void CopyFailsEachUserWhenTheContactListIsOverTheContactLimit()
        {
            var worker = BeginBehindLicence(out var dir);
            var mae = Address("mae");
            // Four contacts in one group exceed the limit of three, so the list goes to over3,
            // users.csv goes to Failures, and no contact is written for mae.
            File.WriteAllLines(Path.Combine(dir, "list.csv"), new[] {"Team,a@example.com", "Team,b@example.com", "Team,c@example.com", "Team,d@example.com"});
            File.WriteAllLines(Path.Combine(dir, "users.csv"), new[] {"Mae," + mae});

            FileFormatAdapter.CsvAppend(worker, Args, Path.Combine(dir, "list.csv"), Path.Combine(dir, "users.csv"), dir);

            Assert.True(File.Exists(Path.Combine(dir, "over3", "list.csv")));
            Assert.True(File.Exists(Path.Combine(dir, "Failures", "users.csv")));
            Assert.Empty(Items(Mailbox(mae), WellKnownFolderName.QuickContacts));
        }

        [Fact]
        public void RemoveDeletesTheContactAndGivesPartialWhereItIsMissing()
        {
            var worker = BeginBehindLicence(out var dir);
            var kim = Address("kim");
            foreach (var address in new[] {"bob@example.com", "cy@example.com"})
            {
                new Contact(Mailbox(kim)) {EmailAddresses = {[EmailAddressKey.EmailAddress1] = address}}.Save(WellKnownFolderName.Contacts);
            }
            File.WriteAllLines(Path.Combine(dir, "remove.csv"), new[] {"bob@example.com"});
            // lee has no contacts, so bob is found and removed only for kim, and that partial
            // result sends users.csv to Partial.
            File.WriteAllLines(Path.Combine(dir, "users.csv"), new[] {"Lee," + Address("lee"), "Kim," + kim});

            FileFormatAdapter.CsvDelete(worker, Args, Path.Combine(dir, "remove.csv"), Path.Combine(dir, "users.csv"), dir);

            Assert.Equal("cy@example.com", Contents(Mailbox(kim), WellKnownFolderName.Contacts));
            Assert.True(File.Exists(Path.Combine(dir, "Partial", "users.csv")));
        }
    }
}
