/*
 * Dialog that runs one contact-list job over a users CSV on a BackgroundWorker: Append copies a
 * contact list and Delete removes a contact, both through FileFormatAdapter. The user browses for
 * or types the two paths, and the users box recounts its lines on each change. Run asks for
 * confirmation and then starts the worker. Each Msg the worker reports is shown in the owning
 * window's status label and passed to Msg.Process for the shared progress control. On success the
 * dialog closes; on error or cancel it stays open with a message.
 */
namespace FenvoDor.Forms
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;

    using ProgressUpdateControl;

    /// <summary>
    /// Copies a CSV contact list to the users of a users CSV (Append), or removes its first contact
    /// from them (Delete).
    /// </summary>
    internal class ContactListForm : Form
    {
        private ProgressUpdate2 _progressUpdate;

        /// <summary>
        /// Status label of the owning window; each report with a non-empty Status overwrites it.
        /// </summary>
        private Label _statusL;

        private ActivityType _activity;

        /// <summary>
        /// The browse buttons set these paths, but Run reads them again from the text boxes, so a
        /// path typed after browsing is the one used.
        /// </summary>
        private string _contactListPath;

        private string _usersListPath;

        private Label label1;
        private TextBox contactListTB;
        private Button contactListBrowseB;
        private Label label3;
        private Button browseB;
        private OpenFileDialog openFileDialog1;
        private Label label2;
        private Label foundUsersLabel;
        private Button cancelB;
        private Button runB;
        private TextBox filePathTB;
        private Label label4;
        private Label licenseLabel;
        private BackgroundWorker backgroundWorker1;
        private IContainer components = null;

        public ContactListForm(ProgressUpdate2 pUpdate, Label sLabel, ActivityType activity)
        {
            this.InitializeComponent();

            // Both flags are needed, because ReportProgress throws without the first and
            // CancelAsync throws without the second.
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.WorkerSupportsCancellation = true;

            _progressUpdate = pUpdate;
            _statusL = sLabel;
            _activity = activity;

            this.Text = this.runB.Text = activity == ActivityType.Delete ? "Remove Contact" : "Copy Contact List";
            this.FormBorderStyle = FormBorderStyle.FixedSingle;

            // With no SoftwareKey setting, the licensed count shows 0.
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["SoftwareKey"]))
            {
                this.licenseLabel.Text = Util.GetLicensedUsers(ConfigurationManager.AppSettings["SoftwareKey"]).ToString();
            }
            else
            {
                this.licenseLabel.Text = "0";
            }
        }

        private void cancelB_Click(object sender, EventArgs e)
        {
            // CancelAsync only sets CancellationPending, so the job stops only if the adapter
            // checks that flag. The dialog closes at once either way.
            if (this.backgroundWorker1.WorkerSupportsCancellation && this.backgroundWorker1.IsBusy)
            {
                this.backgroundWorker1.CancelAsync();
            }

            this.Close();
        }

        private void contactListBrowseB_Click(object sender, EventArgs e)
        {
            this.openFileDialog1.Filter = "csv files (*.csv)|*.csv";

            if (this.openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                _contactListPath = this.openFileDialog1.FileName;
                this.contactListTB.Text = _contactListPath;
            }
        }

        private void browseB_Click(object sender, EventArgs e)
        {
            // Both browse buttons share one dialog, so the filter is set on each use. Setting
            // filePathTB.Text raises TextChanged, which recounts the users.
            this.openFileDialog1.Filter = "csv files (*.csv)|*.csv";

            if (this.openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                _usersListPath = this.openFileDialog1.FileName;
                this.filePathTB.Text = _usersListPath;
            }
        }

        /// <summary>
        /// Counts every line of the file, header and blank lines included: a header plus three user
        /// rows shows 4. Any read failure, such as a missing or locked file, shows the error text
        /// instead. This runs on the UI thread for each edit of the path.
        /// </summary>
        private void ReCalculateUsersFound(string filePath)
        {
            try
            {
                List<string> users = File.ReadAllLines(filePath).ToList();
                this.foundUsersLabel.Text = users.Count.ToString();
            }
            catch (Exception)
            {
                this.foundUsersLabel.Text = "Error reading CSV";
            }
        }

        private void runB_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Do you want to continue?", "Are you sure?", MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                // A click while a job is running is ignored without any notice.
                if (!backgroundWorker1.IsBusy)
                {
                    _contactListPath = this.contactListTB.Text;
                    _usersListPath = this.filePathTB.Text;
                    backgroundWorker1.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread, so it must not touch controls. The worker and event args are
        /// passed on so the adapter can call ReportProgress and use the args.
        /// </summary>
        private void RunContactList(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            if (_activity == ActivityType.Delete)
            {
                FileFormatAdapter.DeleteContactCsv(worker, e, _contactListPath, _usersListPath);
            }
            else
            {
                FileFormatAdapter.AppendBuddyListCsv(worker, e, _contactListPath, _usersListPath);
            }
        }

        /// <summary>
        /// Runs on the UI thread. Only Msg reports are used; the percentage and any other kind of
        /// UserState are ignored.
        /// </summary>
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState != null)
            {
                Msg m = e.UserState as Msg;
                if (m != null)
                {
                    if (!string.IsNullOrEmpty(m.Status))
                    {
                        this._statusL.Text = m.Status;
                    }
                    Msg.Process(m);
                }
            }
        }

        /// <summary>
        /// Cancelled is true only if the job set e.Cancel. Only a finish with no error and no
        /// cancel closes the dialog.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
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
                this.Close();
            }
        }

        private void filePathTB_TextChanged(object sender, EventArgs e)
        {
            string filePath = this.filePathTB.Text;

            // The check is case-insensitive, so Users.CSV passes, and it looks only at the ending
            // of the path.
            if (!filePath.ToLowerInvariant().EndsWith(".csv"))
            {
                this.foundUsersLabel.Text = "File must be CSV format";
            }
            else
            {
                this.ReCalculateUsersFound(filePath);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout and event wiring. runB gets its text in the constructor, and ControlBox
        /// is off, so the window has no close box.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.contactListTB = new TextBox();
            this.contactListBrowseB = new Button();
            this.label3 = new Label();
            this.browseB = new Button();
            this.openFileDialog1 = new OpenFileDialog();
            this.label2 = new Label();
            this.foundUsersLabel = new Label();
            this.cancelB = new Button();
            this.runB = new Button();
            this.filePathTB = new TextBox();
            this.label4 = new Label();
            this.licenseLabel = new Label();
            this.backgroundWorker1 = new BackgroundWorker();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(128, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Select CSV contact list:";
            // 
            // contactListTB
            // 
            this.contactListTB.Location = new System.Drawing.Point(15, 33);
            this.contactListTB.Name = "contactListTB";
            this.contactListTB.Size = new System.Drawing.Size(455, 20);
            this.contactListTB.TabIndex = 1;
            // 
            // contactListBrowseB
            // 
            this.contactListBrowseB.Location = new System.Drawing.Point(491, 30);
            this.contactListBrowseB.Name = "contactListBrowseB";
            this.contactListBrowseB.Size = new System.Drawing.Size(75, 23);
            this.contactListBrowseB.TabIndex = 2;
            this.contactListBrowseB.Text = "Browse...";
            this.contactListBrowseB.UseVisualStyleBackColor = true;
            this.contactListBrowseB.Click += new EventHandler(this.contactListBrowseB_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 63);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(122, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "Select CSV of users:";
            // 
            // filePathTB
            // 
            this.filePathTB.Location = new System.Drawing.Point(15, 79);
            this.filePathTB.Name = "filePathTB";
            this.filePathTB.Size = new System.Drawing.Size(455, 20);
            this.filePathTB.TabIndex = 4;
            this.filePathTB.TextChanged += new EventHandler(this.filePathTB_TextChanged);
            // 
            // browseB
            // 
            this.browseB.Location = new System.Drawing.Point(491, 76);
            this.browseB.Name = "browseB";
            this.browseB.Size = new System.Drawing.Size(75, 23);
            this.browseB.TabIndex = 5;
            this.browseB.Text = "Browse...";
            this.browseB.UseVisualStyleBackColor = true;
            this.browseB.Click += new EventHandler(this.browseB_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 112);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(124, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Number of users found: ";
            // 
            // foundUsersLabel
            // 
            this.foundUsersLabel.AutoSize = true;
            this.foundUsersLabel.ForeColor = System.Drawing.Color.Red;
            this.foundUsersLabel.Location = new System.Drawing.Point(165, 112);
            this.foundUsersLabel.Name = "foundUsersLabel";
            this.foundUsersLabel.Size = new System.Drawing.Size(0, 13);
            this.foundUsersLabel.TabIndex = 7;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 134);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(147, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "Number of users licensed for: ";
            // 
            // licenseLabel
            // 
            this.licenseLabel.AutoSize = true;
            this.licenseLabel.Location = new System.Drawing.Point(165, 134);
            this.licenseLabel.Name = "licenseLabel";
            this.licenseLabel.Size = new System.Drawing.Size(0, 13);
            this.licenseLabel.TabIndex = 9;
            // 
            // cancelB
            // 
            this.cancelB.Location = new System.Drawing.Point(491, 167);
            this.cancelB.Name = "cancelB";
            this.cancelB.Size = new System.Drawing.Size(75, 23);
            this.cancelB.TabIndex = 11;
            this.cancelB.Text = "Cancel";
            this.cancelB.UseVisualStyleBackColor = true;
            this.cancelB.Click += new EventHandler(this.cancelB_Click);
            // 
            // runB
            // 
            this.runB.Location = new System.Drawing.Point(342, 167);
            this.runB.Name = "runB";
            this.runB.Size = new System.Drawing.Size(143, 23);
            this.runB.TabIndex = 10;
            this.runB.UseVisualStyleBackColor = true;
            this.runB.Click += new EventHandler(this.runB_Click);
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new DoWorkEventHandler(this.RunContactList);
            this.backgroundWorker1.ProgressChanged += new ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // ContactListForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(578, 202);
            this.ControlBox = false;
            this.Controls.Add(this.licenseLabel);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.foundUsersLabel);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.runB);
            this.Controls.Add(this.cancelB);
            this.Controls.Add(this.browseB);
            this.Controls.Add(this.filePathTB);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.contactListBrowseB);
            this.Controls.Add(this.contactListTB);
            this.Controls.Add(this.label1);
            this.Name = "ContactListForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
