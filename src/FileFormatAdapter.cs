/*
 * Reads user and contact-list input, either a folder of XML exports or CSV files, and turns each
 * entry into a User before handing the list to Engine for migrate, append, delete-all or
 * delete-contact work on a BackgroundWorker. Each public entry method runs Common first, then its
 * Xml or Csv pipeline, then an optional email notice, and finally writes noEmails.txt and
 * timings.txt under logs. The adapters report progress and failures through ReportProgress and
 * move unusable input files into FailPath or OverMaxPath. The static path fields and
 * _licensedUsers are set by Common and read by later steps, so Common must succeed first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using log4net;

namespace FenvoDor
{
    /// <summary>
    /// Shared state for one run of a migrate, append or delete: Common sets the licence count and
    /// output folders, and the Create methods collect users without email. Common clears NoEmails
    /// at the start of each run.
    /// </summary>
    internal static class FileFormatAdapter
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Filled with the STID of each user whose email is empty, the text "null" or "email not
        /// found", and written to logs\noEmails.txt after the engine finishes.
        /// </summary>
        private static readonly List<string> NoEmails = new List<string>();
        /// <summary>
        /// Checked per entry by GetUserListCsvAdapter and XMLAdapter: with 5, entries 1 to 5 are
        /// kept and the 6th shows the limit message and ends the loop; with 0 the first entry
        /// already stops it.
        /// </summary>
        private static int _licensedUsers;
        /// <summary>
        /// These output folders keep the previous run's values whenever Common stops before
        /// reaching the folder step, for example on a failed connection.
        /// </summary>
        public static string FailPath;
        public static string SuccessPath;
        public static string PartialPath;
        public static string OverMaxPath;

        /// <summary>
        /// Migrates every *.xml export in selectedPath. Returns false when Common fails or a cancel
        /// is pending before the work starts; once the engine has run it returns true even if it
        /// was cancelled or some users failed, which show up through e.Cancel and progress messages
        /// instead.
        /// </summary>
        public static bool MigrateFromST(BackgroundWorker worker, DoWorkEventArgs e, string selectedPath)
        {
            if (!Common(worker, e, selectedPath))
                return false;

            // A cancel requested while Common ran is caught here, before any input file is read.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return false;
            }

            var timings = XmlMigrate(worker, e, selectedPath);

            // The setting is compared case-insensitively, so "true" and "True" both enable the
            // email, and a missing EnableEmail key makes ToUpperInvariant throw
            // NullReferenceException. The email is built from ProgressUpdate.Errors.
            if (System.Configuration.ConfigurationManager.AppSettings["EnableEmail"].ToUpperInvariant() == "TRUE")
            {
                Email.SendEmailNotification(ProgressUpdateControl.ProgressUpdate.Errors);
            }

            // FileMode.Create truncates, so the file holds only this run's list.
            using (var file = new StreamWriter(new FileStream("logs\\noEmails.txt", FileMode.Create)))
            {
                foreach (var item in NoEmails)
                {
                    file.WriteLine(item);
                }
            }

            // Skipped for an empty result, which both avoids dividing by zero in the average and
            // leaves any earlier timings.txt untouched.
            if (timings.Keys.Count > 0)
            {
                using (var timingsFile = new StreamWriter(new FileStream("logs\\timings.txt", FileMode.Create)))
                {
                    timingsFile.WriteLine("Total Entries =" + timings.Keys.Count);
                    // Seconds are summed as decimal; for three entries of 2, 3 and 4 seconds this
                    // writes Total Time =9 and then Average Time =3.
                    timingsFile.WriteLine("Total Time =" + timings.Values.Sum(t => (decimal)t.TotalSeconds) + " seconds");
                    timingsFile.WriteLine("Average Time =" + (timings.Values.Sum(t => (decimal)t.TotalSeconds) / timings.Keys.Count) + " seconds");
                    // One line per engine key with its elapsed TimeSpan.
                    foreach (var kv in timings)
                    {
                        timingsFile.WriteLine("{0} - {1}", kv.Key, kv.Value);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Adds the contacts from the CSV at buddyListFullPath to every user listed in the CSV at
        /// usersToAppendFullPath. The users file's directory is what Common receives, so the output
        /// folders are made from that folder.
        /// </summary>
        public static bool AppendBuddyListCsv(BackgroundWorker worker, DoWorkEventArgs e, string buddyListFullPath, string usersToAppendFullPath)
        {
            string dir;
            // GetDirectoryName throws on a malformed path; that ends the run with false before any
            // connection check or licence step.
            try
            {
                dir = Path.GetDirectoryName(usersToAppendFullPath);
            }
            catch (Exception ex)
            {
                Log.Error("Exception getting directory name of the users file path: " + ex.TargetSite + "\n", ex);
                return false;
            }

            if (!Common(worker, e, dir))
                return false;

            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return false;
            }

            // The same completion steps as MigrateFromST follow: optional email, noEmails.txt,
            // then timings.txt when there are entries.
            var timingsDictionary = CsvAppend(worker, e, buddyListFullPath, usersToAppendFullPath, dir);

            if (System.Configuration.ConfigurationManager.AppSettings["EnableEmail"].ToUpperInvariant() == "TRUE")
            {
                Email.SendEmailNotification(ProgressUpdateControl.ProgressUpdate.Errors);
            }

            using (var file = new StreamWriter(new FileStream("logs\\noEmails.txt", FileMode.Create)))
            {
                foreach (var item in NoEmails)
                {
                    file.WriteLine(item);
                }
            }

            if (timingsDictionary.Keys.Count > 0)
            {
                using (var timingsFile = new StreamWriter(new FileStream("logs\\timings.txt", FileMode.Create)))
                {
                    timingsFile.WriteLine("Total Entries =" + timingsDictionary.Keys.Count);
                    timingsFile.WriteLine("Total Time =" + timingsDictionary.Values.Sum(t => (decimal)t.TotalSeconds) + " seconds");
                    timingsFile.WriteLine("Average Time =" + (timingsDictionary.Values.Sum(t => (decimal)t.TotalSeconds) / timingsDictionary.Keys.Count) + " seconds");
                    foreach (var kv in timingsDictionary)
                    {
                        timingsFile.WriteLine("{0} - {1}", kv.Key, kv.Value);
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// Clears the whole contact list of every user named in the CSV at usersToDeletePath, using
        /// that file's folder for the output folders.
        /// </summary>
        public static bool DeleteBuddyListsCsv(BackgroundWorker worker, DoWorkEventArgs e, string usersToDeletePath)
        {
            string dir;
            try
            {
                dir = Path.GetDirectoryName(usersToDeletePath);
            }
            catch (Exception ex)
            {
                Log.Error("Exception getting directory name of the users file path: " + ex.TargetSite + "\n", ex);
                return false;
            }

            if (!Common(worker, e, dir))
                return false;

            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return false;
            }

            // No contact file is read on this path; the users carry only the name and email from
            // each line.
            var timingsDictionary = CsvDeleteAll(worker, e, usersToDeletePath, dir);

            if (System.Configuration.ConfigurationManager.AppSettings["EnableEmail"].ToUpperInvariant() == "TRUE")
            {
                Email.SendEmailNotification(ProgressUpdateControl.ProgressUpdate.Errors);
            }

            using (var file = new StreamWriter(new FileStream("logs\\noEmails.txt", FileMode.Create)))
            {
                foreach (var item in NoEmails)
                {
                    file.WriteLine(item);
                }
            }

            if (timingsDictionary.Keys.Count > 0)
            {
                using (var timingsFile = new StreamWriter(new FileStream("logs\\timings.txt", FileMode.Create)))
                {
                    timingsFile.WriteLine("Total Entries =" + timingsDictionary.Keys.Count);
                    timingsFile.WriteLine("Total Time =" + timingsDictionary.Values.Sum(t => (decimal)t.TotalSeconds) + " seconds");
                    timingsFile.WriteLine("Average Time =" + (timingsDictionary.Values.Sum(t => (decimal)t.TotalSeconds) / timingsDictionary.Keys.Count) + " seconds");
                    foreach (var kv in timingsDictionary)
                    {
                        timingsFile.WriteLine("{0} - {1}", kv.Key, kv.Value);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Removes the contact named first in the CSV contact list from every user in the users
        /// CSV. It follows the same steps as the append operation.
        /// </summary>
        public static bool DeleteContactCsv(BackgroundWorker worker, DoWorkEventArgs e, string contactListFullPath, string usersFullPath)
        {
            // The users file's folder, not the contact list's, decides where the Failures,
            // Converted, Partial and over-limit folders are made.
            string dir;
            try
            {
                dir = Path.GetDirectoryName(usersFullPath);
            }
            catch (Exception ex)
            {
                Log.Error("Exception getting directory name of the users file path: " + ex.TargetSite + "\n", ex);
                return false;
            }

            if (!Common(worker, e, dir))
                return false;

            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return false;
            }

            // The contact list is read through the same adapter as append, so a contact file above
            // MaxContactCount is moved to OverMaxPath here too.
            var timingsDictionary = CsvDelete(worker, e, contactListFullPath, usersFullPath, dir);

            if (System.Configuration.ConfigurationManager.AppSettings["EnableEmail"].ToUpperInvariant() == "TRUE")
            {
                Email.SendEmailNotification(ProgressUpdateControl.ProgressUpdate.Errors);
            }

            using (var file = new StreamWriter(new FileStream("logs\\noEmails.txt", FileMode.Create)))
            {
                foreach (var item in NoEmails)
                {
                    file.WriteLine(item);
                }
            }

            if (timingsDictionary.Keys.Count > 0)
            {
                using (var timingsFile = new StreamWriter(new FileStream("logs\\timings.txt", FileMode.Create)))
                {
                    timingsFile.WriteLine("Total Entries =" + timingsDictionary.Keys.Count);
                    timingsFile.WriteLine("Total Time =" + timingsDictionary.Values.Sum(t => (decimal)t.TotalSeconds) + " seconds");
                    timingsFile.WriteLine("Average Time =" + (timingsDictionary.Values.Sum(t => (decimal)t.TotalSeconds) / timingsDictionary.Keys.Count) + " seconds");
                    foreach (var kv in timingsDictionary)
                    {
                        timingsFile.WriteLine("{0} - {1}", kv.Key, kv.Value);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Prepares a run and returns false when it must not go on: a pending cancel, which also
        /// sets e.Cancel, a failed server connection check, or the trial limit. The checks come
        /// first so that a cancelled or unconnected run reads no licence and changes no state. Only
        /// after all pass are NoEmails cleared, the progress control initialised and the four
        /// output folders set beneath selectedPath.
        /// </summary>
        public static bool Common(BackgroundWorker worker, DoWorkEventArgs e, string selectedPath)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return false;
            }

            worker.ReportProgress(0, new ProgressUpdateControl.Msg("Connecting to Exchange", true));
            // A failed check leaves e.Cancel unset; the user sees only the error message in the
            // progress control.
            if (!ExchangeConnection.CheckConnection())
            {
                worker.ReportProgress(0, new ProgressUpdateControl.Msg("Error connecting to EWS. Check credentials.", false));
                return false;
            }

            worker.ReportProgress(0, new ProgressUpdateControl.Msg("", true));

            var softwareKey = System.Configuration.ConfigurationManager.AppSettings["SoftwareKey"];
            // Stored for the adapters' per-entry licence check; the key comes from the SoftwareKey
            // app setting.
            _licensedUsers = Util.GetLicensedUsers(softwareKey);

            // Reached only by runs that passed the connection check; a true result stops the run
            // before NoEmails or any output folder is touched.
            var trialRunsExceeded = Util.IncrementAndCheckTrialRunCount();
            if (trialRunsExceeded)
            {
                System.Windows.Forms.MessageBox.Show("The trial license is only good for 10 runs.  To process further users, contact Example Vendor (support@vendor.example) to request more licenses.",
                                                     "Trial License Limit Reached");
                Log.Fatal("Trial license limit reached. The trial license is only good for 10 runs.  To process further users, contact Example Vendor (support@vendor.example) to request more licenses.");
                return false;
            }

            NoEmails.Clear();
            worker.ReportProgress(0, new ProgressUpdateControl.Msg { InitializeProgressControl = true });
            FailPath = Util.CreateOutputFolder(selectedPath, "Failures");
            SuccessPath = Util.CreateOutputFolder(selectedPath, "Converted");
            PartialPath = Util.CreateOutputFolder(selectedPath, "Partial");
            // The folder name follows User.MaxContactCount, so with a limit of 250 it is
            // "over250"; reading the field also runs User's static constructor, which parses that
            // limit from config.
            OverMaxPath = Util.CreateOutputFolder(selectedPath, "over" + User.MaxContactCount);
            return true;
        }

        /// <summary>
        /// Builds users from every XML file in dirPath and passes them straight to Engine.Migrate;
        /// files XMLAdapter skipped are simply absent from the list.
        /// </summary>
        public static Dictionary<string, TimeSpan> XmlMigrate(BackgroundWorker worker, DoWorkEventArgs e, string dirPath)
        {
            var users = XMLAdapter(worker, e, dirPath);
            return Engine.Migrate(worker, e, users, dirPath);
        }

        /// <summary>
        /// Runs the append pipeline in order: read the contact list once, read the users, give
        /// every user that list, then hand them to Engine.Append. If the contact list comes back
        /// null, the users are still read and combined.
        /// </summary>
        public static Dictionary<string, TimeSpan> CsvAppend(BackgroundWorker worker, DoWorkEventArgs e, string buddyListPath, string usersToUpdatePath, string dirPath)
        {
            User buddyList = GetBuddyListCsvAdapter(worker, e, buddyListPath, dirPath);
            List<User> users = GetUserListCsvAdapter(worker, e, usersToUpdatePath, dirPath);
            List<User> usersAndBuddyList = CombineUsersAndBuddyList(worker, e, buddyList, users);
            return Engine.Append(worker, e, usersAndBuddyList, dirPath);
        }

        /// <summary>
        /// Users built here have no BuddyList, since only names and emails are read from each line.
        /// </summary>
        public static Dictionary<string, TimeSpan> CsvDeleteAll(BackgroundWorker worker, DoWorkEventArgs e, string userPath, string dirPath)
        {
            List<User> users = GetUserListCsvAdapter(worker, e, userPath, dirPath);
            return Engine.DeleteAll(worker, e, users, dirPath);
        }

        /// <summary>
        /// Mirrors CsvAppend step for step, handing the combined users to Engine.Delete instead.
        /// </summary>
        public static Dictionary<string, TimeSpan> CsvDelete(BackgroundWorker worker, DoWorkEventArgs e, string contactListPath, string usersPath, string dirPath)
        {
            User contactList = GetBuddyListCsvAdapter(worker, e, contactListPath, dirPath);
            List<User> users = GetUserListCsvAdapter(worker, e, usersPath, dirPath);
            List<User> usersAndContactList = CombineUsersAndBuddyList(worker, e, contactList, users);
            return Engine.Delete(worker, e, usersAndContactList, dirPath);
        }

        /// <summary>
        /// Reads the whole contact CSV into one User whose BuddyList holds its groups; that User
        /// serves only to carry the list. Returns a fresh User with no list on cancel and null on a
        /// read, build or empty-list failure, so callers must handle both.
        /// </summary>
        public static User GetBuddyListCsvAdapter(BackgroundWorker worker, DoWorkEventArgs e, string buddyListPath, string selectedPath)
        {
            Log.Info("Creating buddy list using: " + buddyListPath);
            worker.ReportProgress(0, new ProgressUpdateControl.Msg("Creating buddy list", true));
            var file = Path.GetFileName(buddyListPath);
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return new User();
            }
            // If reading the file fails, the failure is reported and null is returned.
            List<string> lines = null;
            try
            {
                lines = File.ReadAllLines(buddyListPath).ToList();
            }
            catch (Exception ex)
            {
                Log.Fatal("Bad csv encountered - " + file);
                Log.Fatal("Exception in " + ex.TargetSite.Name, ex);
                ReportFailure(worker, "Bad csv encountered " + ex.GetType() + "- " + file);
                return null;
            }
            try
            {
                // A file with no lines comes back null here and is moved to FailPath; a
                // mis-formatted line or a list above MaxContactCount throws instead and is handled
                // by the catch below.
                User user = CreateBuddyListCsv(worker, lines);
                if (user == null)
                {
                    ReportFailure(worker, "Failed to create buddylist for " + file);
                    // The file goes into FailPath, wherever it was picked from.
                    var failPath = FailPath + "\\" + file;
                    try
                    {
                        File.Move(buddyListPath, failPath);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Exception in " + ex.TargetSite.Name, ex);
                    }
                    return null;
                }
                user.FileName = buddyListPath;
                if (!user.BuddyList.Any())
                {
                    Log.Info("No users to convert");
                    worker.ReportProgress(0, new ProgressUpdateControl.Msg("No users to convert", false));
                    return null;
                }
                worker.ReportProgress(0, new ProgressUpdateControl.Msg("", true));
                return user;
            }
            catch (Exception ex)
            {
                if (ex.Message.Equals("Buddy List size exceeds Max size restriction"))
                {
                    try
                    {
                        File.Move(buddyListPath, OverMaxPath + "\\" + file);
                    }
                    catch (Exception moveEx)
                    {
                        Log.Error("Exception in " + moveEx.TargetSite.Name, moveEx);
                    }
                }
                ReportFailure(worker, "Buddy List size exceeds Max size restriction");
                return null;
            }
        }

        /// <summary>
        /// Turns each line of the users CSV into a User, up to the licensed count. It returns a
        /// list in every case: empty on cancel or on an empty or unreadable file, and partial when
        /// a bad line stops the loop, because users built before that line stay in it.
        /// </summary>
        public static List<User> GetUserListCsvAdapter(BackgroundWorker worker, DoWorkEventArgs e, string usersToUpdatePath, string selectedPath)
        {
            var users = new List<User>();
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return users;
            }
            string file = Path.GetFileName(usersToUpdatePath);
            Log.Info("Retrieving list of users using: " + usersToUpdatePath);
            worker.ReportProgress(0, new ProgressUpdateControl.Msg("Creating users list", true));
            List<string> lines = null;
            try
            {
                lines = File.ReadAllLines(usersToUpdatePath).ToList();
                // A file with no lines is not a failure: it is reported as nothing to convert and
                // nothing is moved.
                if (!lines.Any())
                {
                    Log.Info("No users to convert");
                    worker.ReportProgress(0, new ProgressUpdateControl.Msg("No users to convert", false));
                    return users;
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Bad csv encountered - " + file);
                Log.Fatal("Exception in " + ex.TargetSite.Name, ex);
                ReportFailure(worker, "Bad csv encountered" + ex.GetType() + " - " + file);
                return users;
            }
            try
            {
                // TotalUsers is the raw line count, so it exceeds the users returned when the
                // licence limit or a bad line stops early.
                worker.ReportProgress(0, new ProgressUpdateControl.Msg { TotalUsers = lines.Count });
                var count = 0;
                var line = 0;
                foreach (string l in lines)
                {
                    count++;
                    // count rises before this test, so the first entry past the limit is never
                    // built.
                    if (count > _licensedUsers)
                    {
                        System.Windows.Forms.MessageBox.Show(
                            "You are only licensed to process " + _licensedUsers +
                            ".  To process further users, contact Example Vendor (support@vendor.example) to request more licenses.",
                            "License Limit Reached");
                        Log.Fatal("You are only licensed to process " + _licensedUsers + ".  To process further users, contact Example Vendor (support@vendor.example) to request more licenses.");
                        break;
                    }
                    line++;
                    // A blank line yields null, which moves the whole users file to FailPath and
                    // stops reading, so a blank line in the middle drops every later user from
                    // this run.
                    var user = CreateUserCsv(worker, l);
                    if (user == null)
                    {
                        ReportFailure(worker,
                                      "Failed to create user for line " + line + " at " + file);
                        // Replace swaps the selectedPath part of the full path for FailPath and
                        // keeps the file name; this matches because selectedPath is the users
                        // file's own directory.
                        var failPath = usersToUpdatePath.Replace(selectedPath, FailPath);
                        try
                        {
                            File.Move(usersToUpdatePath, failPath);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Exception in " + ex.TargetSite.Name, ex);
                        }
                        break;
                    }
                    user.FileName = usersToUpdatePath;
                    users.Add(user);
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Equals("Buddy List size exceeds Max size restriction"))
                {
                    File.Move(file, OverMaxPath + "\\" + file);
                }
                Log.Error("Exception " + ex.TargetSite, ex);
                ReportFailure(worker, "Exception - see logs");
            }
            return users;
        }

        /// <summary>
        /// Every user gets the same List instance, so a change to one user's BuddyList is seen by
        /// all of them. If buddyList is null, each user gets a null BuddyList and fails.
        /// </summary>
        public static List<User> CombineUsersAndBuddyList(BackgroundWorker worker, DoWorkEventArgs e, User buddyList, List<User> usersToAppend)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return usersToAppend;
            }

            foreach (var user in usersToAppend)
            {
                // Name, Email and FileName read from the users file are kept; only BuddyList is
                // replaced.
                user.BuddyList = buddyList?.BuddyList;
            }
            return usersToAppend;
        }

        /// <summary>
        /// Builds one User per *.xml file directly inside selectedPath, without searching
        /// subfolders, up to the licensed count. Files are taken in the order Directory.GetFiles
        /// returns them; a bad file is reported and moved or left, and the loop goes on, so the
        /// result holds only the files that built cleanly.
        /// </summary>
        public static List<User> XMLAdapter(BackgroundWorker worker, DoWorkEventArgs e, string selectedPath)
        {
            var users = new List<User>();
            Log.Info("Performing migration using xml in folder: " + selectedPath);
            var fileQueue = new Queue<string>(Directory.GetFiles(selectedPath, "*.xml").ToList());
            if (!fileQueue.Any())
            {
                Log.Info("No users to convert");
                worker.ReportProgress(0, new ProgressUpdateControl.Msg("No users to convert", false));
                return users;
            }

            // TotalUsers is the file count, set before any file is opened.
            worker.ReportProgress(0, new ProgressUpdateControl.Msg("Adapting XML files", true) { TotalUsers = fileQueue.Count });

            var count = 0;
            while (fileQueue.Any())
            {
                // Checked before each file, so a cancel returns the users already built.
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return users;
                }

                var file = fileQueue.Dequeue();
                count++;
                if (count > _licensedUsers)
                {
                    System.Windows.Forms.MessageBox.Show(
                        "You are only licensed to process " + _licensedUsers +
                        ".  To process further users, contact Example Vendor (support@vendor.example) to request more licenses.",
                        "License Limit Reached");
                    Log.Fatal("You are only licensed to process " + _licensedUsers + ".  To process further users, contact Example Vendor (support@vendor.example) to request more licenses.");

                    break;
                }
                XDocument xDoc = null;
                try
                {
                    // A load failure only logs; xDoc stays null, CreateUserXml then returns null,
                    // and the file follows the failure path below and is moved to FailPath.
                    xDoc = XDocument.Load(file);
                }
                catch (Exception ex)
                {
                    Log.Fatal("Bad xml encountered - " + file);
                    Log.Fatal("Exception in " + ex.TargetSite.Name, ex);
                }

                try
                {
                    var user = CreateUserXml(worker, xDoc);
                    if (user == null)
                    {
                        ReportFailure(worker, "Failed to create buddylist for " + Path.GetFileName(file));
                        // As in the CSV adapter, Replace swaps the selected folder for FailPath
                        // and keeps the file name.
                        var failPath = file.Replace(selectedPath, FailPath);
                        try
                        {
                            File.Move(file, failPath);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Exception in " + ex.TargetSite.Name, ex);
                        }
                        // Moves on to the next file, where the CSV adapter ends its loop at the
                        // first bad entry.
                        continue;
                    }
                    user.FileName = file;
                    users.Add(user);
                }
                catch (Exception ex)
                {
                    if (ex.Message.Equals("Buddy List size exceeds Max size restriction"))
                    {
                        // The file name alone, whichever separator GetFiles used.
                        var localName = Path.GetFileName(file);
                        try
                        {
                            File.Move(file, OverMaxPath + "\\" + localName);
                        }
                        catch (Exception moveEx)
                        {
                            Log.Error("Exception in " + moveEx.TargetSite.Name, moveEx);
                        }
                    }
                    else
                    {
                        Log.Error("Exception in " + ex.TargetSite.Name, ex);
                        ReportFailure(worker, "Failed to create buddylist for " + Path.GetFileName(file));
                    }
                }
            }
            return users;
        }

        /// <summary>
        /// Builds a user from a "name,email" line; fields after the second are ignored, and a line
        /// without a comma throws from the constructor instead of returning null.
        /// </summary>
        private static User CreateUserCsv(BackgroundWorker worker, string line)
        {
            if (string.IsNullOrEmpty(line))
            {
                Log.Error("Cannot create user from an empty line");
                return null;
            }
            var user = new User(line);
            // The text values "null" and "email not found" count as missing, as do null and empty.
            if (string.IsNullOrEmpty(user.Email) || user.Email == "null" || user.Email == "email not found")
            {
                NoEmails.Add(user.STID);
            }
            // Progress shows the email for CSV users, while the XML path shows the STID.
            worker.ReportProgress(0, new ProgressUpdateControl.Msg { CurrentUser = user.Email });
            Log.InfoFormat("Now Creating User {0}", user.Email);
            return user;
        }

        /// <summary>
        /// Builds the single contact-list User from all lines of the contact CSV; parsing and the
        /// size limit are enforced by the User constructor, which throws rather than returning
        /// null.
        /// </summary>
        private static User CreateBuddyListCsv(BackgroundWorker worker, List<string> lines)
        {
            if (lines.Count == 0)
            {
                Log.Error("There are no lines to read in the file.");
                return null;
            }

            var user = new User(lines);
            worker.ReportProgress(0, new ProgressUpdateControl.Msg { CurrentUser = "Creating buddy list" });
            Log.InfoFormat("Now Creating BuddyList");
            if (user.BuddyList == null)
            {
                ReportFailure(worker, "Unable to get buddy list");
                return null;
            }
            return user;
        }

        /// <summary>
        /// Returns null, and so fails the file, when the document did not load, has no
        /// requestStatus element equal to SUCCESS, or yields no buddy list; exceptions from the
        /// User constructor pass to the caller.
        /// </summary>
        private static User CreateUserXml(BackgroundWorker worker, XDocument doc)
        {
            if (doc == null)
                return null;

            // Only the first requestStatus element anywhere in the document is checked, and the
            // comparison is case-sensitive.
            XElement requestStatus = doc.Descendants("requestStatus").FirstOrDefault();
            if (requestStatus == null || requestStatus.Value != "SUCCESS")
            {
                // The message embeds the whole document text, so a large export makes a large log
                // entry and progress message.
                ReportFailure(worker, "Improperly formatted xml document: \n" + doc.ToString(SaveOptions.None));
                return null;
            }

            var user = new User(doc);
            if (string.IsNullOrEmpty(user.Email) || user.Email == "null" || user.Email == "email not found")
            {
                NoEmails.Add(user.STID);
            }
            worker.ReportProgress(0, new ProgressUpdateControl.Msg { CurrentUser = user.STID });
            Log.InfoFormat("Now Creating {0} -> {1}", user.STID, user.Email);
            if (user.BuddyList == null)
            {
                ReportFailure(worker, "Unable to get buddy list for user: " + user.STID);
                return null;
            }
            return user;
        }

        /// <summary>
        /// Logs at Fatal level and sends the message to the progress control flagged with
        /// UserFailed.
        /// </summary>
        private static void ReportFailure(BackgroundWorker worker, string message)
        {
            Log.Fatal(message);
            worker.ReportProgress(0, new ProgressUpdateControl.Msg(message, false) { UserFailed = true });
        }
    }
}
