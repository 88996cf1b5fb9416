/*
 * Holds one user or one contact list, built from a CSV line, a set of CSV lines or an XML export,
 * and makes the per-user server calls for append, delete-all and delete-contact. Contacts are
 * grouped into Group objects and capped at MaxContactCount, read once from config; a larger list
 * throws an exception whose message the adapters match to move the file aside. The instance
 * methods report progress through the BackgroundWorker and turn any exception into a
 * ConversionResult.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using log4net;

namespace FenvoDor
{
    internal class User
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Parsed from the MaxLyncContacts app setting; a missing or non-numeric value makes
        /// int.Parse throw, so the first use of User fails with TypeInitializationException.
        /// </summary>
        public static int MaxContactCount;

        public User()
        {
        }

        static User()
        {
            MaxContactCount = int.Parse(ConfigurationManager.AppSettings["MaxLyncContacts"]);
            // This over-limit folder is made relative to the current working directory.
            if (!Directory.Exists("over" + MaxContactCount))
            {
                Directory.CreateDirectory("over" + MaxContactCount);
            }
        }

        public User(List<string> lines)
        {
            BuddyList = GetBuddyList(lines);
        }

        public User(string line)
        {
            // Only the first two comma fields are used; fewer than two throws
            // IndexOutOfRangeException. STID stays null on this path.
            var parts = line.Split(',');
            Name = parts[0];
            Email = parts[1];
        }

        public User(string line, ActivityType activity)
        {
            var parts = line.Split(',');
            // Only DeleteAll sets any field; any other activity leaves Name and Email null.
            switch (activity)
            {
                case ActivityType.DeleteAll:
                    Name = parts[0];
                    Email = parts[1];
                    break;
            }
        }

        /// <summary>
        /// Name, UserEmailAddress, STUserID and DateExported must each exist, since First throws
        /// InvalidOperationException when one is missing.
        /// </summary>
        public User(XDocument doc)
        {
            Name = doc.Descendants("Name").First().Value;
            Email = doc.Descendants("UserEmailAddress").First().Value;
            STID = doc.Descendants("STUserID").First().Value;
            var exportDate = doc.Descendants("DateExported").First().Value;
            DateTime result;
            // When the date does not parse, the first two dash-separated parts are swapped, so
            // a-b-c becomes b-a-c before the second parse; fewer than three parts throws
            // IndexOutOfRangeException, and a result that still fails throws FormatException.
            if (!DateTime.TryParse(exportDate, out result))
            {
                var dates = exportDate.Split('-');
                exportDate = dates[1] + "-" + dates[0] + "-" + dates[2];
            }
            Exported = DateTime.Parse(exportDate);
            // Built after Name is set, so the size-limit log line can name the user.
            BuddyList = GetBuddyList(doc);
        }

        public string Name { get; set; }
        public string Email { get; set; }
        public string STID { get; set; }
        public DateTime Exported { get; set; }
        public List<Group> BuddyList { get; set; }
        public string FileName { get; set; }

        public override string ToString()
        {
            return STID + " -> sip:" + Email;
        }

        /// <summary>
        /// Each line must split into one or two comma fields. Two fields add the contact to the
        /// group of that name, created on first sight, so "Team,e1" then "Team,e2" give one Team
        /// group with two entries; one field always makes its own unnamed group, even when an
        /// unnamed one already exists.
        /// </summary>
        private List<Group> GetBuddyList(List<string> lines)
        {
            var buddyList = new List<Group>();
            var lineCount = 0;
            foreach (var line in lines)
            {
                lineCount++;
                var lineParts = line.Split(',');
                // A line with two commas has three parts and ends the whole read with an
                // ArgumentException naming its 1-based line number.
                if (lineParts.Length != 1 && lineParts.Length != 2)
                {
                    Log.Error("A csv line was discovered that was mis-formatted.");
                    throw new ArgumentException("Line " + lineCount + " does not split (on ',') into 1 nor 2 parts.");
                }
                if (lineParts.Length == 2)
                {
                    var groupName = lineParts[0];
                    var email = lineParts[1];
                    if (buddyList.Any(g => g.GroupName.Equals(groupName)))
                    {
                        var groupToUpdate = buddyList.FirstOrDefault(g => g.GroupName.Equals(groupName));
                        groupToUpdate.GroupUsers.Add(new BuddyEntry(email));
                    }
                    else
                    {
                        buddyList.Add(new Group(groupName, new BuddyEntry(email)));
                    }
                }
                else
                {
                    var email = lineParts[0];
                    buddyList.Add(new Group("", new BuddyEntry(email)));
                }
            }
            // The limit is checked against the number of contacts in all groups.
            var contactCount = buddyList.Sum(g => g.GroupUsers.Count);
            if (contactCount > MaxContactCount)
            {
                Log.FatalFormat("User {0} has more contacts than the allowed limit on the Lync Server: {1} contacts, limit is {2}", Name, contactCount, MaxContactCount);
                throw new Exception("Buddy List size exceeds Max size restriction");
            }
            return buddyList;
        }

        /// <summary>
        /// Collects every Group element anywhere in the export, skipping those whose first
        /// GroupType is Public, and applies the same MaxContactCount test as the CSV version.
        /// </summary>
        private List<Group> GetBuddyList(XContainer doc)
        {
            var buddyList = new List<Group>();
            var groups = doc.Descendants("Group");
            foreach (var g in groups)
            {
                var groupType = g.Descendants("GroupType").FirstOrDefault();
                if ((groupType != null) && (groupType.Value == "Public"))
                {
                    continue;
                }
                buddyList.Add(new Group(g));
            }
            var contactCount = buddyList.Sum(g => g.GroupUsers.Count);
            if (contactCount > MaxContactCount)
            {
                Log.FatalFormat("User {0} has more contacts than the allowed limit on the Lync Server: {1} contacts, limit is {2}", Name, contactCount, MaxContactCount);
                throw new Exception("Buddy List size exceeds Max size restriction");
            }
            return buddyList;
        }

        /// <summary>
        /// TotalContacts counts entries across all groups; any exception, including one from a null
        /// BuddyList, is logged and returned as Failure instead of reaching the engine.
        /// </summary>
        public ConversionResult AppendBuddyList(BackgroundWorker worker, DoWorkEventArgs e)
        {
            ConversionResult result;
            try
            {
                worker.ReportProgress(0, new ProgressUpdateControl.Msg { TotalContacts = BuddyList.Sum(x => x.GroupUsers.Count) });
                result = ExchangeConnection.UploadBuddyList(worker, e, this);
            }
            catch (Exception ex)
            {
                Log.Fatal("Exception in " + ex.TargetSite.Name, ex);
                result = ConversionResult.Failure;
            }
            return result;
        }

        /// <summary>
        /// A false result from the server delete maps to Failure, and so does an exception, after
        /// logging.
        /// </summary>
        public ConversionResult DeleteBuddyList()
        {
            try
            {
                var status = ConversionResult.Success;

                if (!ExchangeConnection.DeleteBuddyList(Email))
                {
                    status = ConversionResult.Failure;
                }
                return status;
            }
            catch (Exception ex)
            {
                Log.Fatal("Exception in " + ex.TargetSite.Name, ex);
                return ConversionResult.Failure;
            }
        }

        /// <summary>
        /// Deletes only the first entry of the first group, which for a contact CSV is the contact
        /// on its first line. TotalContacts is reported as the group count. A false result gives
        /// Partial, while an empty list makes bGroup null, throws, and gives Failure.
        /// </summary>
        public ConversionResult DeleteContact(BackgroundWorker worker)
        {
            try
            {
                worker.ReportProgress(0, new ProgressUpdateControl.Msg { TotalContacts = BuddyList.Count });
                var status = ConversionResult.Success;

                var bGroup = BuddyList.FirstOrDefault();
                if (!ExchangeConnection.DeleteContact(Email, bGroup.GroupUsers.FirstOrDefault()))
                {
                    status = ConversionResult.Partial;
                }
                return status;
            }
            catch (Exception ex)
            {
                Log.Fatal("Exception in " + ex.TargetSite.Name, ex);
                return ConversionResult.Failure;
            }
        }
    }
}
