namespace FenvoDor.Forms
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;

    using Microsoft.Exchange.WebServices.Data;

    using ProgressUpdateControl;

    /// <summary>
    /// Dialog that takes a CSV of users and clears their contact lists on a background worker,
    /// reporting status to the label passed in.
    /// </summary>
    public class ClearContactListsForm : Form
    {
        private ProgressUpdate2 _progressUpdate;

        private Label _statusL;

        private string _usersListPath;

        private Label label1;
        private Button browseB;
        private OpenFileDialog openFileDialog1;
        private Label label2;
        private Label foundUsersLabel;
        private Button cancelB;
        private Button clearB;
        private TextBox filePathTB;
        private Label label4;
        private Label licenseLabel;
        private BackgroundWorker backgroundWorker1;
        private IContainer components = null;

        public ClearContactListsForm(ProgressUpdate2 pUpdate, Label sLabel)
        {
            this.InitializeComponent();

            // ProgressChanged is only raised when WorkerReportsProgress is true, and CancelAsync
            // throws unless WorkerSupportsCancellation is true.
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.WorkerSupportsCancellation = true;

            _progressUpdate = pUpdate;
            _statusL = sLabel;

            this.FormBorderStyle = FormBorderStyle.FixedSingle;

            // Reading the key also sets the trial flag in Util that later run-count checks rely
            // on. With no key the label shows 0, and a key holding Users=-1 shows -1.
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
            if (this.backgroundWorker1.WorkerSupportsCancellation && this.backgroundWorker1.IsBusy)
            {
                // CancelAsync only sets CancellationPending; the work stops only if the DoWork
                // code checks it.
                this.backgroundWorker1.CancelAsync();
            }

            this.Close();
        }

        private void browseB_Click(object sender, EventArgs e)
        {
            this.openFileDialog1.Filter = "csv files (*.csv)|*.csv";

            if (this.openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                _usersListPath = this.openFileDialog1.FileName;
                // Setting the text raises TextChanged, which stores the path again and recounts
                // users.
                this.filePathTB.Text = _usersListPath;
            }
        }

        private void ReCalculateUsersFound(string filePath)
        {
            try
            {
                // Every line counts, header and blank lines included: a header plus three users
                // shows 4.
                List<string> users = File.ReadAllLines(filePath).ToList();
                this.foundUsersLabel.Text = users.Count.ToString();
            }
            catch (Exception)
            {
                this.foundUsersLabel.Text = "Error reading CSV";
            }
        }

        private void clearB_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Do you want to continue?", "Are you sure?", MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                // RunWorkerAsync throws if the worker is already running, so a second click is
                // ignored.
                if (!backgroundWorker1.IsBusy)
                {
                    backgroundWorker1.RunWorkerAsync();                    
                }
            }
        }

        private void ClearBuddyLists(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // Runs on the worker thread; e is passed on so the adapter can set Cancel or Result.
            FileFormatAdapter.DeleteBuddyListsCsv(worker, e, _usersListPath);
        }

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
                    // A state that is not a Msg is ignored, and an empty status keeps the previous
                    // text.
                    Msg.Process(m);
                }
            }
        }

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
                // The form closes only on success; after an error or cancel it stays open.
                this.Close();
            }
        }

        private void filePathTB_TextChanged(object sender, EventArgs e)
        {
            string filePath = this.filePathTB.Text;
            _usersListPath = filePath;

            // Runs on every keystroke. The match ignores case, so "USERS.CSV" is accepted.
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

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.browseB = new Button();
            this.openFileDialog1 = new OpenFileDialog();
            this.label2 = new Label();
            this.foundUsersLabel = new Label();
            this.cancelB = new Button();
            this.clearB = new Button();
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
            this.label1.Size = new System.Drawing.Size(196, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Select CSV of users to clear contact list:";
            // 
            // browseB
            // 
            this.browseB.Location = new System.Drawing.Point(491, 30);
            this.browseB.Name = "browseB";
            this.browseB.Size = new System.Drawing.Size(75, 23);
            this.browseB.TabIndex = 1;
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
            this.label2.Location = new System.Drawing.Point(12, 66);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(227, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Number of users found to clear contact list for: ";
            // 
            // foundUsersLabel
            // 
            this.foundUsersLabel.AutoSize = true;
            this.foundUsersLabel.ForeColor = System.Drawing.Color.Red;
            this.foundUsersLabel.Location = new System.Drawing.Point(245, 66);
            this.foundUsersLabel.Name = "foundUsersLabel";
            this.foundUsersLabel.Size = new System.Drawing.Size(0, 13);
            this.foundUsersLabel.TabIndex = 3;
            // 
            // cancelB
            // 
            this.cancelB.Location = new System.Drawing.Point(491, 137);
            this.cancelB.Name = "cancelB";
            this.cancelB.Size = new System.Drawing.Size(75, 23);
            this.cancelB.TabIndex = 4;
            this.cancelB.Text = "Cancel";
            this.cancelB.UseVisualStyleBackColor = true;
            this.cancelB.Click += new EventHandler(this.cancelB_Click);
            // 
            // clearB
            // 
            this.clearB.Location = new System.Drawing.Point(342, 137);
            this.clearB.Name = "clearB";
            this.clearB.Size = new System.Drawing.Size(143, 23);
            this.clearB.TabIndex = 5;
            this.clearB.Text = "Clear Contact Lists";
            this.clearB.UseVisualStyleBackColor = true;
            this.clearB.Click += new EventHandler(this.clearB_Click);
            // 
            // filePathTB
            // 
            this.filePathTB.Location = new System.Drawing.Point(15, 33);
            this.filePathTB.Name = "filePathTB";
            this.filePathTB.Size = new System.Drawing.Size(455, 20);
            this.filePathTB.TabIndex = 6;
            this.filePathTB.TextChanged += new EventHandler(this.filePathTB_TextChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 88);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(147, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Number of users licensed for: ";
            // 
            // licenseLabel
            // 
            this.licenseLabel.AutoSize = true;
            this.licenseLabel.Location = new System.Drawing.Point(165, 88);
            this.licenseLabel.Name = "licenseLabel";
            this.licenseLabel.Size = new System.Drawing.Size(0, 13);
            this.licenseLabel.TabIndex = 8;
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new DoWorkEventHandler(this.ClearBuddyLists);
            this.backgroundWorker1.ProgressChanged += new ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // ClearContactListsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(578, 172);
            this.ControlBox = false;
            this.Controls.Add(this.licenseLabel);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.filePathTB);
            this.Controls.Add(this.clearB);
            this.Controls.Add(this.cancelB);
            this.Controls.Add(this.foundUsersLabel);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.browseB);
            this.Controls.Add(this.label1);
            this.Name = "ClearContactListsForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Clear Contact Lists";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
