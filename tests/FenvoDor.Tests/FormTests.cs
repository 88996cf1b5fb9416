/*
 * Drives two forms as a user would. The first test sets MigrateFromStForm's private folder text
 * box to a new empty temporary folder by reflection, then calls its private MigrateBuddyLists with
 * a fresh worker and the shared Args. It checks that a Converted folder appears and that the
 * noEmails list under logs is rewritten. The second test runs MainForm on its own thread, logs a
 * line once the form is shown, closes the form, and checks that the thread ends.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FenvoDor.Forms;
using log4net;
using ProgressUpdateControl;
using Xunit;
using static FenvoDor.Tests.TestSupport;

namespace FenvoDor.Tests
{
    public class FormTests
    {
        [Fact]
        public void MigrateRunsOnTheTypedFolderAndRewritesTheNoEmailsList()
        {
            var dir = Path.Combine(Path.GetTempPath(), "fenvodor-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Directory.CreateDirectory("logs");
            // The ten "stale" lines sit under a path relative to the working directory, and the
            // run must replace them for the last assertion to pass.
            File.WriteAllLines(Path.Combine("logs", "noEmails.txt"), Enumerable.Repeat("stale", 10));
            var worker = new BackgroundWorker {WorkerReportsProgress = true, WorkerSupportsCancellation = true};
            var form = new MigrateFromStForm(new ProgressUpdate2(), new Label());

            ((TextBox) typeof(MigrateFromStForm).GetField("folderTB", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(form)).Text = dir;
            typeof(MigrateFromStForm).GetMethod("MigrateBuddyLists", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(form, new object[] {worker, Args});

            Assert.True(Directory.Exists(Path.Combine(dir, "Converted")));
            Assert.DoesNotContain("stale", File.ReadAllText(Path.Combine("logs", "noEmails.txt")));
        }

        [Fact]
        public void MainWindowClosesWhileTheLogConsoleIsBeingWritten()
        {
            var ui = new Thread(() =>
            {
                var form = new MainForm();
                form.Shown += (sender, e) =>
                {
                    LogManager.GetLogger(typeof(FormTests)).Info("closing");
                    // Long enough for the log watcher to take the event and hand it to this thread.
                    Thread.Sleep(1500);
                    form.Close();
                };
                Application.Run(form);
            }) {IsBackground = true};
            // WinForms expects the thread that runs the message loop to be in a single-threaded
            // apartment.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();

            // Join returns false if the thread is still running after 30 seconds, for example when
            // closing the form blocks.
            Assert.True(ui.Join(TimeSpan.FromSeconds(30)));
        }
    }
}
