using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using log4net;
using System.Reflection;
using ProgressUpdateControl;

namespace FenvoDor
{
    internal static class Engine
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static Dictionary<string, TimeSpan> Append(BackgroundWorker worker, DoWorkEventArgs e, List<User> users,
                                                          string selectedPath)
        {
            var resultTimes = new Dictionary<string, TimeSpan>();

            var destinationPath = "";
            string oldpath = users.FirstOrDefault().FileName;
            int resultLevel = 1;

            DateTime start = DateTime.Now;

            foreach (User user in users)
            {
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return resultTimes;
                }

                DateTime uStart = DateTime.Now;
                worker.ReportProgress(0, new Msg() { CurrentUser = user.Name +" "+ user.STID});

                Log.InfoFormat("Appending Buddy List for {0}", user.Email);

                switch (user.AppendBuddyList(worker, e))
                {
                    case ConversionResult.Failure:
                        ReportFailure(worker, "Failed to create buddylist for " + user.Email);
                        if (resultLevel < 3)
                        {
                            resultLevel = 3;
                            destinationPath = user.FileName.Replace(selectedPath, FileFormatAdapter.FailPath);
                        }
                        break;

                    case ConversionResult.Partial:
                        ReportFailure(worker, "Partially created buddylist for " + user.Email);
                        if (resultLevel < 2)
                        {
                            resultLevel = 2;
                            destinationPath = user.FileName.Replace(selectedPath, FileFormatAdapter.PartialPath);
                        }
                        break;

                    case ConversionResult.Success:
                        Log.Warn("Successfully created " + user.Email);
                        worker.ReportProgress(0, new Msg() { UserFinished = user.Email });
                        if (resultLevel == 1)
                        {
                            destinationPath = user.FileName.Replace(selectedPath, FileFormatAdapter.SuccessPath);
                        }
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }

                DateTime uStop = DateTime.Now;

                TimeSpan ts = uStop - uStart;
                resultTimes[user.FileName] = ts;

                Log.InfoFormat("Processing {0} - {1}", user.FileName, ts);
            }

            try
            {
                File.Move(oldpath, destinationPath);
            }
            catch (Exception ex)
            {
                Log.Error("Exception in " + ex.TargetSite.Name, ex);
            }

            DateTime stop = DateTime.Now;
            Log.InfoFormat("Copy Contact List process timespan = {0}", stop - start);
            return resultTimes;
        }

        public static Dictionary<string, TimeSpan> Migrate(BackgroundWorker worker, DoWorkEventArgs e, List<User> users,
                                                           string selectedPath)
        {
            var resultTimes = new Dictionary<string, TimeSpan>();

            DateTime start = DateTime.Now;
            foreach (User user in users)
            {
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return resultTimes;
                }

                DateTime uStart = DateTime.Now;
                worker.ReportProgress(0, new Msg() {CurrentUser = user.Name + " " + user.STID});

                Log.InfoFormat("Migrating Buddy List for {0}", user.Email);

                string destinationPath;

                switch (user.AppendBuddyList(worker, e))
                {
                    case ConversionResult.Failure:
                        ReportFailure(worker, "Failed to create buddylist for " + user.Email);
                        destinationPath = user.FileName.Replace(selectedPath, FileFormatAdapter.FailPath);
                        break;

                    case ConversionResult.Success:
                        Log.Warn("Successfully created " + user.Email);
                        worker.ReportProgress(0, new Msg() { UserFinished = user.Email });
                        destinationPath = user.FileName.Replace(selectedPath, FileFormatAdapter.SuccessPath);
                        break;

                    case ConversionResult.Partial:
                        ReportFailure(worker, "Partially create buddylist for " + user.Email);
                        destinationPath = user.FileName.Replace(selectedPath, FileFormatAdapter.PartialPath);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
                DateTime uStop = DateTime.Now;

                TimeSpan ts = uStop - uStart;
                resultTimes[user.FileName] = ts;

                Log.InfoFormat("Processing {0} - {1}", user.FileName, ts);

                try
                {
                    File.Move(user.FileName, destinationPath);
                }
                catch (Exception ex)
                {
                    Log.Error("Exception in " + ex.TargetSite.Name, ex);
                }
            }

            var stop = DateTime.Now;
            Log.InfoFormat("Migrate process timespan = {0}", stop - start);
            return resultTimes;
        }

        public static Dictionary<string, TimeSpan> DeleteAll(BackgroundWorker worker, DoWorkEventArgs e, List<User> users,
                                                              string selectedPath)
        {
            var resultTimes = new Dictionary<string, TimeSpan>();

            var destinationPath = "";
            string oldpath = users.FirstOrDefault().FileName;
            int resultLevel = 1;

            DateTime start = DateTime.Now;

            foreach (User user in users)
            {
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return resultTimes;
                }

                DateTime uStart = DateTime.Now;
                worker.ReportProgress(0, new Msg() { CurrentUser = user.Name + " " + user.STID });

                switch (user.DeleteBuddyList())
                {
                    case ConversionResult.Failure:
                        ReportFailure(worker, "Failed to delete buddylist for " + user.Email);
                        if (resultLevel < 3)
                        {
                            resultLevel = 3;
                            destinationPath = user.FileName.Replace(selectedPath, FileFormatAdapter.FailPath);
                        }
                        break;

                    case ConversionResult.Partial:
                        if (resultLevel < 2)
                        {
                            resultLevel = 2;
                            destinationPath = user.FileName.Replace(selectedPath, FileFormatAdapter.PartialPath);
                        }
                        break;

                    case ConversionResult.Success:
                        Log.Warn("Successfully deleted buddylist for " + user.Email);
                        worker.ReportProgress(0, new Msg() { UserFinished = user.Email });
                        if (resultLevel == 1)
                        {
                            destinationPath = user.FileName.Replace(selectedPath, FileFormatAdapter.SuccessPath);
                        }
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }

                DateTime uStop = DateTime.Now;

                TimeSpan ts = uStop - uStart;
                resultTimes[user.FileName] = ts;

                Log.InfoFormat("Processing {0} - {1}", user.FileName, ts);
            }

            try
            {
                File.Move(oldpath, destinationPath);
            }
            catch (Exception ex)
            {
                Log.Error("Exception in " + ex.TargetSite.Name, ex);
            }

            DateTime stop = DateTime.Now;
            Log.InfoFormat("Clear Contact Lists process timespan = {0}", stop - start);
            return resultTimes;
        }

        public static Dictionary<string, TimeSpan> Delete(BackgroundWorker worker, DoWorkEventArgs e, List<User> users, 
            string selectedPath)
        {
            var resultTimes = new Dictionary<string, TimeSpan>();

            DateTime start = DateTime.Now;
            foreach (User user in users)
            {
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return resultTimes;
                }

                DateTime uStart = DateTime.Now;
                worker.ReportProgress(0, new Msg() { CurrentUser = user.Name + " " + user.STID });

                string destinationPath;
                switch (user.DeleteContact(worker))
                {
                    case ConversionResult.Failure:
                        ReportFailure(worker, "Failed to delete contact for " + user.Email);
                        destinationPath = user.FileName.Replace(selectedPath, FileFormatAdapter.FailPath);
                        break;

                    case ConversionResult.Success:
                        Log.Warn("Successfully deleted contact for " + user.Email);
                        worker.ReportProgress(0, new Msg() { UserFinished = user.Email });
                        destinationPath = user.FileName.Replace(selectedPath, FileFormatAdapter.SuccessPath);
                        break;

                    case ConversionResult.Partial:
                        destinationPath = user.FileName.Replace(selectedPath, FileFormatAdapter.PartialPath);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }

                DateTime uStop = DateTime.Now;

                TimeSpan ts = uStop - uStart;
                resultTimes[user.FileName] = ts;

                Log.InfoFormat("Processing {0} - {1}", user.FileName, ts);

                try
                {
                    File.Move(user.FileName, destinationPath);
                }
                catch (Exception ex)
                {
                    Log.Error("Exception in " + ex.TargetSite.Name, ex);
                }
            }

            var stop = DateTime.Now;
            Log.InfoFormat("Delete process timespan = {0}", stop - start);
            return resultTimes;
        }

        private static void ReportFailure(BackgroundWorker worker, string message)
        {
            Log.Fatal(message);
            worker.ReportProgress(0, new Msg(message, false) { UserFailed = true });
        }
    }
}
