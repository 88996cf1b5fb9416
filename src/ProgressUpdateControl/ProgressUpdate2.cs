/*
 * User control that shows progress reports, one Msg at a time. Its constructor registers it as
 * ProgressUpdate.Instance, through which Msg.Process reaches it, so the control built last
 * receives every report. Apply merges each report into running state. A report that initializes
 * the control resets the counters, totals change only on positive values, labels change only on
 * non-null text, and both bars are redrawn after each report.
 */
namespace ProgressUpdateControl
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Shows the status line, the current user and contact, and the users and contacts done of
    /// their totals. The one instance is ProgressUpdate.Instance.
    /// </summary>
    public class ProgressUpdate2 : UserControl
    {
        private int _finishedUsers;
        private int _totalContacts;
        /// <summary>
        /// Counts contacts done toward the latest TotalContacts. A new total restarts the count at
        /// zero, so the contacts bar covers one batch at a time.
        /// </summary>
        private int _finishedContacts;

        private Label statusL;
        private Label label1;
        private Label currentUserL;
        private Label label2;
        private Label currentContactL;
        private Label label3;
        private ProgressBar usersPB;
        private Label label4;
        private ProgressBar contactsPB;

        public ProgressUpdate2()
        {
            this.InitializeComponent();
            ProgressUpdate.Instance = this;
        }

        public DateTime StartTime { get; private set; }
        public int TotalUsers { get; private set; }
        public int FailedUsers { get; private set; }

        internal string CurrentUser
        {
            get { return this.currentUserL.Text; }
        }

        /// <summary>
        /// Sets labels, so it must run on the UI thread. The users bar counts failed users as done:
        /// 10 users with 3 finished and 1 failed shows 4 of 10.
        /// </summary>
        internal void Apply(Msg m, bool statusOk)
        {
            if (m.InitializeProgressControl)
            {
                StartTime = DateTime.Now;
                TotalUsers = FailedUsers = _finishedUsers = _totalContacts = _finishedContacts = 0;
                this.currentUserL.Text = this.currentContactL.Text = "";
            }
            if (m.TotalUsers > 0)
            {
                TotalUsers = m.TotalUsers;
            }
            if (m.TotalContacts > 0)
            {
                _totalContacts = m.TotalContacts;
                _finishedContacts = 0;
            }
            if (m.CurrentUser != null)
            {
                this.currentUserL.Text = m.CurrentUser;
            }
            if (m.CurrentContact != null)
            {
                this.currentContactL.Text = m.CurrentContact;
            }
            if (m.UserFinished != null)
            {
                _finishedUsers++;
            }
            if (m.ContactFinished != null)
            {
                _finishedContacts++;
            }
            if (m.UserFailed)
            {
                FailedUsers++;
            }
            if (m.Status != null)
            {
                this.statusL.Text = m.Status;
                this.statusL.ForeColor = statusOk ? SystemColors.ControlText : Color.Red;
            }
            SetBar(this.usersPB, _finishedUsers + FailedUsers, TotalUsers);
            SetBar(this.contactsPB, _finishedContacts, _totalContacts);
        }

        /// <summary>
        /// Maximum is at least 1, so a zero total shows an empty bar, and done is capped at the
        /// maximum: 12 done of 10 shows a full bar.
        /// </summary>
        private static void SetBar(ProgressBar bar, int done, int total)
        {
            bar.Value = 0;
            bar.Maximum = Math.Max(total, 1);
            bar.Value = Math.Min(done, bar.Maximum);
        }

        private void InitializeComponent()
        {
            this.statusL = new Label();
            this.label1 = new Label();
            this.currentUserL = new Label();
            this.label2 = new Label();
            this.currentContactL = new Label();
            this.label3 = new Label();
            this.usersPB = new ProgressBar();
            this.label4 = new Label();
            this.contactsPB = new ProgressBar();
            this.SuspendLayout();
            // 
            // statusL
            // 
            this.statusL.AutoSize = true;
            this.statusL.Location = new Point(3, 3);
            this.statusL.Name = "statusL";
            this.statusL.Size = new Size(0, 13);
            this.statusL.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(3, 24);
            this.label1.Name = "label1";
            this.label1.Size = new Size(32, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "User:";
            // 
            // currentUserL
            // 
            this.currentUserL.AutoSize = true;
            this.currentUserL.Location = new Point(60, 24);
            this.currentUserL.Name = "currentUserL";
            this.currentUserL.Size = new Size(0, 13);
            this.currentUserL.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(3, 45);
            this.label2.Name = "label2";
            this.label2.Size = new Size(47, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Contact:";
            // 
            // currentContactL
            // 
            this.currentContactL.AutoSize = true;
            this.currentContactL.Location = new Point(60, 45);
            this.currentContactL.Name = "currentContactL";
            this.currentContactL.Size = new Size(0, 13);
            this.currentContactL.TabIndex = 4;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(3, 68);
            this.label3.Name = "label3";
            this.label3.Size = new Size(37, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Users:";
            // 
            // usersPB
            // 
            this.usersPB.Location = new Point(60, 64);
            this.usersPB.Name = "usersPB";
            this.usersPB.Size = new Size(490, 20);
            this.usersPB.TabIndex = 6;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(3, 94);
            this.label4.Name = "label4";
            this.label4.Size = new Size(52, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Contacts:";
            // 
            // contactsPB
            // 
            this.contactsPB.Location = new Point(60, 90);
            this.contactsPB.Name = "contactsPB";
            this.contactsPB.Size = new Size(490, 20);
            this.contactsPB.TabIndex = 8;
            // 
            // ProgressUpdate2
            // 
            this.Controls.Add(this.contactsPB);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.usersPB);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.currentContactL);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.currentUserL);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.statusL);
            this.Name = "ProgressUpdate2";
            this.Size = new Size(556, 116);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
