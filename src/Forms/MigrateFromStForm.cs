/*
 * A dialog for choosing a folder of XML buddy lists that shows how many .xml files it holds and
 * the licensed user count. After confirmation, it runs the migration on a BackgroundWorker through
 * FileFormatAdapter.MigrateFromST. Progress reports that carry a Msg update the caller's status
 * label and are passed to Msg.Process. Cancel requests cancellation and closes at once, and a
 * successful run reports completion and closes.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using ProgressUpdateControl;

namespace FenvoDor.Forms
{
    public partial class MigrateFromStForm : Form
    {
        /// <summary>
        /// The progress control and status label belong to the caller; of the two, only the label
        /// is written in this code.
        /// </summary>
        public MigrateFromStForm(ProgressUpdate2 pBar, Label sLabel)
        {
            InitializeComponent();
            // Both flags must be set before RunWorkerAsync, because ReportProgress and CancelAsync
            // throw when their flag is false.
            backgroundWorker1.WorkerReportsProgress = true;
            backgroundWorker1.WorkerSupportsCancellation = true;
            _progressUpdate = pBar;
            _statusL = sLabel;
            FormBorderStyle = FormBorderStyle.FixedSingle;

            // A missing or empty key shows 0 without calling Util.
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["SoftwareKey"]))
            {
                licensedUsersL.Text = Util.GetLicensedUsers(ConfigurationManager.AppSettings["SoftwareKey"]).ToString();
            }
            else
            {
                licensedUsersL.Text = "0";
            }
            
        }

        /// <summary>
        /// The folder shown in the text box, browsed or typed.
        /// </summary>
        private string _selectedPath;

        private ProgressUpdate2 _progressUpdate;
        private Label _statusL;


        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private void ShowXMLFolderDialog(object sender, EventArgs e)
        {
            // Dismissing the dialog leaves the current path and text unchanged.
            if (folderBrowserDialog1.ShowDialog() != DialogResult.OK) return;
            _selectedPath = folderBrowserDialog1.SelectedPath;
            // Setting Text raises folderTB_TextChanged, which stores the path again and recounts
            // the files.
            folderTB.Text = _selectedPath;
        }

        private void cancelB_Click(object sender, EventArgs e)
        {
            if (backgroundWorker1.WorkerSupportsCancellation && backgroundWorker1.IsBusy)
            {
                // CancelAsync only signals the worker; the form closes next without waiting for it
                // to stop.
                backgroundWorker1.CancelAsync();
            }
            Close();
        }

        private void migrateB_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Do you want to continue?", "Are you sure?", System.Windows.Forms.MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                // The IsBusy guard stops repeated clicks from starting a second concurrent run.
                if (!backgroundWorker1.IsBusy)
                {
                    backgroundWorker1.RunWorkerAsync();
                }
            }
        }

        private void MigrateBuddyLists(object sender, DoWorkEventArgs e)
        {
            var w = sender as BackgroundWorker;
            // The worker, its event args and the path are handed on so the adapter can report
            // progress and honour cancellation; the path is null if no folder was given.
            FileFormatAdapter.MigrateFromST(w, e, _selectedPath);
        }

        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Reports without a Msg as UserState are ignored.
            if (e.UserState != null)
            {
                var msg = e.UserState as Msg;
                if (msg != null)
                {
                    // An empty status keeps the label's previous text, but the message is still
                    // processed.
                    if (!string.IsNullOrEmpty(msg.Status))
                    {
                        _statusL.Text = msg.Status;
                    }
                    Msg.Process(msg);
                }
            }
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // On error or cancellation the form stays open, so the user can retry or cancel.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
            }
            else if (e.Cancelled)
            {
                MessageBox.Show("Operation cancelled.");
            }
            else
            {
                MessageBox.Show("Conversion complete.");
                Close();
            }
        }

        private void folderTB_TextChanged(object sender, EventArgs e)
        {
            var filePath = folderTB.Text;
            // A typed path replaces any browsed one, so the worker uses whatever the box holds.
            _selectedPath = filePath;
            // Runs on every keystroke, so partial paths usually end in the error text until the
            // path is complete.
            ReCalculateUsersFound(filePath);
        }

        private void ReCalculateUsersFound(string filePath)
        {
            try
            {
                // Searches only the top folder; a folder with three .xml files shows 3. An empty
                // or invalid path throws, and the catch shows the error text.
                var list = Directory.GetFiles(filePath, "*.xml").ToList();
                foundUsersL.Text = list.Count.ToString();
            }
            catch (Exception e)
            {
                foundUsersL.Text = "Error counting XML files in folder path";
                Log.Error("Exception " + e.TargetSite, e);
            }
        }

        
    }
}
