namespace StatusGeneral.Panels
{
	partial class DatabaseStatusPanel
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DatabaseStatusPanel));
			this.lblDatabaseName = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.lblServerName = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.lblDatabaseStatus = new System.Windows.Forms.Label();
			this.pictureBoxStatus = new System.Windows.Forms.PictureBox();
			this.linkConfigureDatabase = new System.Windows.Forms.LinkLabel();
			this.pnlClient.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxStatus)).BeginInit();
			this.SuspendLayout();
			// 
			// pnlClient
			// 
			this.pnlClient.AccessibleDescription = null;
			this.pnlClient.AccessibleName = null;
			resources.ApplyResources(this.pnlClient, "pnlClient");
			this.pnlClient.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(254)))), ((int)(((byte)(254)))));
			this.pnlClient.BackgroundImage = null;
			this.pnlClient.Controls.Add(this.linkConfigureDatabase);
			this.pnlClient.Controls.Add(this.lblDatabaseName);
			this.pnlClient.Controls.Add(this.label4);
			this.pnlClient.Controls.Add(this.lblServerName);
			this.pnlClient.Controls.Add(this.label2);
			this.pnlClient.Controls.Add(this.lblDatabaseStatus);
			this.pnlClient.Controls.Add(this.pictureBoxStatus);
			this.pnlClient.Font = null;
			// 
			// lblDatabaseName
			// 
			this.lblDatabaseName.AccessibleDescription = null;
			this.lblDatabaseName.AccessibleName = null;
			resources.ApplyResources(this.lblDatabaseName, "lblDatabaseName");
			this.lblDatabaseName.Font = null;
			this.lblDatabaseName.Name = "lblDatabaseName";
			// 
			// label4
			// 
			this.label4.AccessibleDescription = null;
			this.label4.AccessibleName = null;
			resources.ApplyResources(this.label4, "label4");
			this.label4.Font = null;
			this.label4.Name = "label4";
			// 
			// lblServerName
			// 
			this.lblServerName.AccessibleDescription = null;
			this.lblServerName.AccessibleName = null;
			resources.ApplyResources(this.lblServerName, "lblServerName");
			this.lblServerName.Font = null;
			this.lblServerName.Name = "lblServerName";
			// 
			// label2
			// 
			this.label2.AccessibleDescription = null;
			this.label2.AccessibleName = null;
			resources.ApplyResources(this.label2, "label2");
			this.label2.Font = null;
			this.label2.Name = "label2";
			// 
			// lblDatabaseStatus
			// 
			this.lblDatabaseStatus.AccessibleDescription = null;
			this.lblDatabaseStatus.AccessibleName = null;
			resources.ApplyResources(this.lblDatabaseStatus, "lblDatabaseStatus");
			this.lblDatabaseStatus.ForeColor = System.Drawing.Color.Red;
			this.lblDatabaseStatus.Name = "lblDatabaseStatus";
			// 
			// pictureBoxStatus
			// 
			this.pictureBoxStatus.AccessibleDescription = null;
			this.pictureBoxStatus.AccessibleName = null;
			resources.ApplyResources(this.pictureBoxStatus, "pictureBoxStatus");
			this.pictureBoxStatus.BackgroundImage = null;
			this.pictureBoxStatus.Font = null;
			this.pictureBoxStatus.Image = global::StatusGeneral.Properties.Resources.error16xp;
			this.pictureBoxStatus.ImageLocation = null;
			this.pictureBoxStatus.Name = "pictureBoxStatus";
			this.pictureBoxStatus.TabStop = false;
			// 
			// linkConfigureDatabase
			// 
			this.linkConfigureDatabase.AccessibleDescription = null;
			this.linkConfigureDatabase.AccessibleName = null;
			resources.ApplyResources(this.linkConfigureDatabase, "linkConfigureDatabase");
			this.linkConfigureDatabase.Font = null;
			this.linkConfigureDatabase.LinkColor = System.Drawing.Color.RoyalBlue;
			this.linkConfigureDatabase.Name = "linkConfigureDatabase";
			this.linkConfigureDatabase.TabStop = true;
			this.linkConfigureDatabase.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkConfigureDatabase_LinkClicked);
			// 
			// DatabaseStatusPanel
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = null;
			this.Font = null;
			this.Name = "DatabaseStatusPanel";
			this.pnlClient.ResumeLayout(false);
			this.pnlClient.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxStatus)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

        private System.Windows.Forms.Label lblDatabaseName;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label lblServerName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblDatabaseStatus;
        private System.Windows.Forms.PictureBox pictureBoxStatus;
        private System.Windows.Forms.LinkLabel linkConfigureDatabase;
	}
}
