using System.ComponentModel;
using System.Windows.Forms;

namespace FenvoDor.Forms
{
    partial class MigrateFromStForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.label2 = new System.Windows.Forms.Label();
            this.foundUsersL = new System.Windows.Forms.Label();
            this.cancelB = new System.Windows.Forms.Button();
            this.migrateB = new System.Windows.Forms.Button();
            this.folderTB = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.licensedUsersL = new System.Windows.Forms.Label();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(219, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Select target folder to import XML buddy lists:";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(491, 31);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "Browse...";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.ShowXMLFolderDialog);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 71);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(190, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Number of buddy lists found to migrate:";
            // 
            // foundUsersL
            // 
            this.foundUsersL.AutoSize = true;
            this.foundUsersL.ForeColor = System.Drawing.Color.Red;
            this.foundUsersL.Location = new System.Drawing.Point(208, 71);
            this.foundUsersL.Name = "foundUsersL";
            this.foundUsersL.Size = new System.Drawing.Size(0, 13);
            this.foundUsersL.TabIndex = 3;
            // 
            // cancelB
            // 
            this.cancelB.Location = new System.Drawing.Point(491, 137);
            this.cancelB.Name = "cancelB";
            this.cancelB.Size = new System.Drawing.Size(75, 23);
            this.cancelB.TabIndex = 4;
            this.cancelB.Text = "Cancel";
            this.cancelB.UseVisualStyleBackColor = true;
            this.cancelB.Click += new System.EventHandler(this.cancelB_Click);
            // 
            // migrateB
            // 
            this.migrateB.Location = new System.Drawing.Point(410, 137);
            this.migrateB.Name = "migrateB";
            this.migrateB.Size = new System.Drawing.Size(75, 23);
            this.migrateB.TabIndex = 5;
            this.migrateB.Text = "Migrate";
            this.migrateB.UseVisualStyleBackColor = true;
            this.migrateB.Click += new System.EventHandler(this.migrateB_Click);
            // 
            // folderTB
            // 
            this.folderTB.Location = new System.Drawing.Point(12, 33);
            this.folderTB.Name = "folderTB";
            this.folderTB.Size = new System.Drawing.Size(473, 20);
            this.folderTB.TabIndex = 6;
            this.folderTB.TextChanged += new System.EventHandler(this.folderTB_TextChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 99);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(147, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Number of users licensed for: ";
            // 
            // licensedUsersL
            // 
            this.licensedUsersL.AutoSize = true;
            this.licensedUsersL.Location = new System.Drawing.Point(165, 99);
            this.licensedUsersL.Name = "licensedUsersL";
            this.licensedUsersL.Size = new System.Drawing.Size(0, 13);
            this.licensedUsersL.TabIndex = 8;
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.MigrateBuddyLists);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // MigrateFromStForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(578, 172);
            this.ControlBox = false;
            this.Controls.Add(this.licensedUsersL);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.folderTB);
            this.Controls.Add(this.migrateB);
            this.Controls.Add(this.cancelB);
            this.Controls.Add(this.foundUsersL);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label1);
            this.Name = "MigrateFromStForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Migrate";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Label label1;
        private Button button1;
        private FolderBrowserDialog folderBrowserDialog1;
        private Label label2;
        private Label foundUsersL;
        private Button cancelB;
        private Button migrateB;

        private TextBox folderTB;

        private Label label4;
        private Label licensedUsersL;
        private BackgroundWorker backgroundWorker1;
    }
}
