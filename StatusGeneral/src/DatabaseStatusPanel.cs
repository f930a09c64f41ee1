/*
 * Shows a database's connection status, server name and database name on a dashboard panel.
 * Callers set DatabaseStatus, ServerName and DatabaseName, which only store values, then call
 * RefreshData to push them into the status label, icon and name labels. Clicking the configure
 * link raises ConfigureDatabase to any subscribers.
 */
using System;

namespace StatusGeneral.Panels
{
    /// <summary>
    /// Verifing is the state each new panel starts in, through the field initializer on the
    /// databaseStatus field.
    /// </summary>
    internal enum DatabaseStatus
    {
        Verifing,
        NotConfigured,
        Online,
        Offline
    }

	public partial class DatabaseStatusPanel : LandetroAppFramework.UI.DashboardPanel
	{
        private DatabaseStatus databaseStatus = DatabaseStatus.Verifing;
        private string serverName;
        private string databaseName;

		public DatabaseStatusPanel()
		{
			this.InitializeComponent();
		}

        internal DatabaseStatus DatabaseStatus
        {
            get { return this.databaseStatus; }
            // Only stores the value; the label and icon keep their old look until RefreshData is
            // called.
            set
            {
                this.databaseStatus = value;
            }
        }

        public string ServerName 
        {
            get { return this.serverName; }
            set
            {
                this.serverName = value;
            }
        }

        public string DatabaseName 
        {
            get { return this.databaseName; }
            set
            {
                this.databaseName = value;
            }
        }

        /// <summary>
        /// Backing delegate for ConfigureDatabase; the Synchronized add and remove accessors lock
        /// on the instance while changing the subscriber list.
        /// </summary>
        private EventHandler ConfigureDatabaseEvent;
        public event EventHandler ConfigureDatabase
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { this.ConfigureDatabaseEvent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { this.ConfigureDatabaseEvent -= value; }
        }

        /// <summary>
        /// Maps the stored status to a label text, colour and icon: Verifing and Online show green
        /// with the run image, while NotConfigured and Offline show red with the error image.
        /// </summary>
        public void RefreshData()
        {
            switch (this.databaseStatus)
            {
                case DatabaseStatus.Verifing:
                    this.lblDatabaseStatus.Text = Properties.Resources.DatabaseVerifing;
                    this.lblDatabaseStatus.ForeColor = System.Drawing.Color.Green;
                    this.pictureBoxStatus.Image = global::StatusGeneral.Properties.Resources.run;
                    break;
                case DatabaseStatus.NotConfigured:
                    this.lblDatabaseStatus.Text = Properties.Resources.DatabaseNotConfigured;
                    this.lblDatabaseStatus.ForeColor = System.Drawing.Color.Red;
                    this.pictureBoxStatus.Image = global::StatusGeneral.Properties.Resources.error16xp;
                    break;
                case DatabaseStatus.Offline:
                    this.lblDatabaseStatus.Text = Properties.Resources.DatabaseNotReachable;
                    this.lblDatabaseStatus.ForeColor = System.Drawing.Color.Red;
                    this.pictureBoxStatus.Image = global::StatusGeneral.Properties.Resources.error16xp;
                    break;
                case DatabaseStatus.Online:
                    this.lblDatabaseStatus.Text = Properties.Resources.DatabaseRunning;
                    this.lblDatabaseStatus.ForeColor = System.Drawing.Color.Green;
                    this.pictureBoxStatus.Image = global::StatusGeneral.Properties.Resources.run;
                    break;
                default:
                    break;
            }

            // A missing server name hides both names: with server "" and database "Sales", both
            // labels show NA, because the early return skips the database name check.
            if (String.IsNullOrEmpty(this.serverName))
            {
                this.lblServerName.Text = Properties.Resources.NA;
                this.lblDatabaseName.Text = Properties.Resources.NA;
                return;
            }
            else
                this.lblServerName.Text = this.serverName;

            if (String.IsNullOrEmpty(this.databaseName))
                this.lblDatabaseName.Text = Properties.Resources.NA;
            else
                this.lblDatabaseName.Text = this.databaseName;
        }

        private void linkConfigureDatabase_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // Raises the event with this panel as sender and null arguments, and does nothing when
            // there are no subscribers.
            if(this.ConfigureDatabaseEvent != null)
                this.ConfigureDatabaseEvent(this, null);
        }
	}
}
