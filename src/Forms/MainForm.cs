/*
 * Main window that opens each job as a modal dialog, handing it this window's progress control and
 * status label, and sends the log to its read-only text box.
 */
using System;
using System.Windows.Forms;

namespace FenvoDor.Forms
{
    /// <summary>
    /// The main window: opens each job's dialog with this window's progress control and status
    /// label, and shows the log in its text box.
    /// </summary>
    public partial class MainForm : LoggingForm
    {
        public MainForm()
        {
            InitializeComponent();
            // Must come after InitializeComponent, which creates logTB.
            SetLoggingConsole(logTB);
        }

        private void migrateB_Click(object sender, EventArgs e)
        {
            // A form shown with ShowDialog is not disposed when it closes, so using disposes it
            // once the dialog returns.
            using (var form = new MigrateFromStForm(progressUpdate, statusL))
            {
                form.ShowDialog(this);
            }
        }

        private void copyB_Click(object sender, EventArgs e)
        {
            // Copy and Remove open the same dialog; only the ActivityType differs.
            using (var form = new ContactListForm(progressUpdate, statusL, ActivityType.Append))
            {
                form.ShowDialog(this);
            }
        }

        private void removeB_Click(object sender, EventArgs e)
        {
            using (var form = new ContactListForm(progressUpdate, statusL, ActivityType.Delete))
            {
                form.ShowDialog(this);
            }
        }

        private void clearListsB_Click(object sender, EventArgs e)
        {
            using (var form = new ClearContactListsForm(progressUpdate, statusL))
            {
                form.ShowDialog(this);
            }
        }

        private void clearLogB_Click(object sender, EventArgs e)
        {
            ClearConsole();
        }
    }
}
