using System.Windows.Forms;
using ProgressUpdateControl;

namespace FenvoDor.Forms
{
    partial class MainForm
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
            this.migrateB = new System.Windows.Forms.Button();
            this.copyB = new System.Windows.Forms.Button();
            this.removeB = new System.Windows.Forms.Button();
            this.clearListsB = new System.Windows.Forms.Button();
            this.clearLogB = new System.Windows.Forms.Button();
            this.statusL = new System.Windows.Forms.Label();
            this.progressUpdate = new ProgressUpdateControl.ProgressUpdate2();
            this.logTB = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // migrateB
            // 
            this.migrateB.Location = new System.Drawing.Point(12, 12);
            this.migrateB.Name = "migrateB";
            this.migrateB.Size = new System.Drawing.Size(100, 23);
            this.migrateB.TabIndex = 0;
            this.migrateB.Text = "Migrate...";
            this.migrateB.UseVisualStyleBackColor = true;
            this.migrateB.Click += new System.EventHandler(this.migrateB_Click);
            // 
            // copyB
            // 
            this.copyB.Location = new System.Drawing.Point(118, 12);
            this.copyB.Name = "copyB";
            this.copyB.Size = new System.Drawing.Size(130, 23);
            this.copyB.TabIndex = 1;
            this.copyB.Text = "Copy Contact List...";
            this.copyB.UseVisualStyleBackColor = true;
            this.copyB.Click += new System.EventHandler(this.copyB_Click);
            // 
            // removeB
            // 
            this.removeB.Location = new System.Drawing.Point(254, 12);
            this.removeB.Name = "removeB";
            this.removeB.Size = new System.Drawing.Size(110, 23);
            this.removeB.TabIndex = 2;
            this.removeB.Text = "Remove Contact...";
            this.removeB.UseVisualStyleBackColor = true;
            this.removeB.Click += new System.EventHandler(this.removeB_Click);
            // 
            // clearListsB
            // 
            this.clearListsB.Location = new System.Drawing.Point(370, 12);
            this.clearListsB.Name = "clearListsB";
            this.clearListsB.Size = new System.Drawing.Size(130, 23);
            this.clearListsB.TabIndex = 3;
            this.clearListsB.Text = "Clear Contact Lists...";
            this.clearListsB.UseVisualStyleBackColor = true;
            this.clearListsB.Click += new System.EventHandler(this.clearListsB_Click);
            // 
            // clearLogB
            // 
            this.clearLogB.Location = new System.Drawing.Point(506, 12);
            this.clearLogB.Name = "clearLogB";
            this.clearLogB.Size = new System.Drawing.Size(82, 23);
            this.clearLogB.TabIndex = 4;
            this.clearLogB.Text = "Clear Log";
            this.clearLogB.UseVisualStyleBackColor = true;
            this.clearLogB.Click += new System.EventHandler(this.clearLogB_Click);
            // 
            // statusL
            // 
            this.statusL.AutoSize = true;
            this.statusL.Location = new System.Drawing.Point(12, 45);
            this.statusL.Name = "statusL";
            this.statusL.Size = new System.Drawing.Size(0, 13);
            this.statusL.TabIndex = 5;
            // 
            // progressUpdate
            // 
            this.progressUpdate.Location = new System.Drawing.Point(12, 64);
            this.progressUpdate.Name = "progressUpdate";
            this.progressUpdate.Size = new System.Drawing.Size(556, 116);
            this.progressUpdate.TabIndex = 6;
            // 
            // logTB
            // 
            this.logTB.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.logTB.Location = new System.Drawing.Point(12, 186);
            this.logTB.Multiline = true;
            this.logTB.Name = "logTB";
            this.logTB.ReadOnly = true;
            this.logTB.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.logTB.Size = new System.Drawing.Size(576, 262);
            this.logTB.TabIndex = 7;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(600, 460);
            this.Controls.Add(this.logTB);
            this.Controls.Add(this.progressUpdate);
            this.Controls.Add(this.statusL);
            this.Controls.Add(this.clearLogB);
            this.Controls.Add(this.clearListsB);
            this.Controls.Add(this.removeB);
            this.Controls.Add(this.copyB);
            this.Controls.Add(this.migrateB);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Instant Contact Manager";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Button migrateB;
        private Button copyB;
        private Button removeB;
        private Button clearListsB;
        private Button clearLogB;
        private Label statusL;
        private ProgressUpdate2 progressUpdate;
        private TextBox logTB;
    }
}
