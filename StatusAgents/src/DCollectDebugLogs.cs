/*
 * Shows a modal progress dialog that collects debug logs from one computer. The caller sets
 * Computer, User and Password before showing it, because Load starts the background worker. The
 * worker runs a DebugingTask, and that task's StatusChanged reports become worker progress. The UI
 * thread shows each report on the bar and label after a resource lookup. When the worker ends, the
 * last message is shown in an information or error box, DialogResult is set and the form closes.
 * Cancel while busy cancels the worker and closes with Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Globalization;
using System.Threading;

using Deployment;
using ESECCrmi.DeploymentHistory;
using GfiLogging;

namespace StatusAgents
{
    public class DCollectDebugLogs : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.ProgressBar pbProgress;
        private System.ComponentModel.BackgroundWorker bgworkerCollectLogs;
        private string computer;         // the target computer
        private string user;             // user for target computer
        private string password;         // password for target computer
        private CultureInfo mainCultureInfo = Thread.CurrentThread.CurrentUICulture;
        /// <summary>
        /// Holds the text most recently shown in lblStatus, or the exception message that stopped
        /// the worker. RunWorkerCompleted shows it to the user.
        /// </summary>
        private string lastMessage;
        /// <summary>
        /// Set on the worker thread and read on the UI thread in RunWorkerCompleted.
        /// </summary>
        private DebugingTask task;
        private System.ComponentModel.IContainer components = null;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DCollectDebugLogs));
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.pbProgress = new System.Windows.Forms.ProgressBar();
            this.bgworkerCollectLogs = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.AccessibleDescription = null;
            this.btnCancel.AccessibleName = null;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.BackgroundImage = null;
            this.btnCancel.Font = null;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.AccessibleDescription = null;
            this.lblStatus.AccessibleName = null;
            resources.ApplyResources(this.lblStatus, "lblStatus");
            this.lblStatus.AutoEllipsis = true;
            this.lblStatus.Font = null;
            this.lblStatus.Name = "lblStatus";
            // 
            // pbProgress
            // 
            this.pbProgress.AccessibleDescription = null;
            this.pbProgress.AccessibleName = null;
            resources.ApplyResources(this.pbProgress, "pbProgress");
            this.pbProgress.BackgroundImage = null;
            this.pbProgress.Font = null;
            this.pbProgress.Name = "pbProgress";
            // 
            // bgworkerCollectLogs
            // 
            this.bgworkerCollectLogs.WorkerReportsProgress = true;
            this.bgworkerCollectLogs.WorkerSupportsCancellation = true;
            this.bgworkerCollectLogs.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgworkerCollectLogs_DoWork);
            this.bgworkerCollectLogs.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgworkerCollectLogs_RunWorkerCompleted);
            this.bgworkerCollectLogs.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgworkerCollectLogs_ProgressChanged);
            // 
            // DCollectDebugLogs
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.pbProgress);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.btnCancel);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = null;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DCollectDebugLogs";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.DCollectDebugLogs_Load);
            this.ResumeLayout(false);

        }

        public DCollectDebugLogs()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Write-only, and read only when Load starts the worker.
        /// </summary>
        public string Computer
        {
            set { this.computer = value; }
        }

        public string User
        {
            set { this.user = value; }
        }

        public string Password
        {
            set { this.password = value; }
        }

        /// <summary>
        /// Runs on the worker thread. An exception is caught and kept in lastMessage, so the
        /// completed handler sees no error and decides by task.IsSuccessfull.
        /// </summary>
        private void bgworkerCollectLogs_DoWork(object sender, DoWorkEventArgs e)
        {
            GFILog.LogInfo(">> Start collection logs...");
            try
            {
                Thread.CurrentThread.CurrentUICulture = (CultureInfo)this.mainCultureInfo.Clone();

                this.task = new DebugingTask();
                this.task.StatusChanged += new DebugingTask.StatusDelegate(task_StatusChanged);
                // An empty or missing user name selects the second argument's mode.
                this.task.ExecuteTask(this.computer, string.IsNullOrEmpty(this.user), this.user, this.password);
            }
            catch (Exception ex)
            {
                GFILog.LogError(ex.Message);
                this.lastMessage = ex.Message;
            }
            GFILog.LogInfo("<<");
        }

        /// <summary>
        /// Raised on the worker thread. ReportProgress delivers progress and message to
        /// bgworkerCollectLogs_ProgressChanged on the UI thread.
        /// </summary>
        private void task_StatusChanged(StatusType type, int progress, string message)
        {
            this.bgworkerCollectLogs.ReportProgress(progress, message);
        }

        private void bgworkerCollectLogs_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressBar.Value throws if progress is outside the bar's Minimum..Maximum.
            this.pbProgress.Value = e.ProgressPercentage;
            this.lblStatus.Text = this.FormatMessage((string)e.UserState);
            this.lastMessage = this.lblStatus.Text;
        }

        /// <summary>
        /// Runs on the UI thread. The result box shows the last formatted progress message, or the
        /// error that stopped the worker. task is null if the DebugingTask constructor threw. A
        /// dialog cancelled while the worker ran shows no result.
        /// </summary>
        private void bgworkerCollectLogs_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // After CancelAsync, CancellationPending stays true, so a dialog already closing from
            // the Cancel click gets no result box.
            if (this.bgworkerCollectLogs.CancellationPending)
                return;
            this.btnCancel.Text = Properties.Resources.OK;
            if (this.task != null && this.task.IsSuccessfull)
            {
                CommonUtils.MsgBox.Show(this.lastMessage, MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                CommonUtils.MsgBox.Show(this.lastMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.DialogResult = DialogResult.Cancel;
            }
            this.Close();
        }

        /// <summary>
        /// The message format is "key|arg1|arg2…": the first part names a resource string and the
        /// rest fill its placeholders. Example: "Copy|srv1|3" formats resource Copy with {0}="srv1"
        /// and {1}="3". A single part returns the resource string unformatted.
        /// </summary>
        private string FormatMessage(string message)
        {
            string result = "";
            string[] temp = message.Split("|".ToCharArray());
            if (temp.Length == 1)
                result = Properties.Resources.ResourceManager.GetString(temp[0]);
            else if (temp.Length > 1)
            {
                object[] args = new object[temp.Length - 1];
                for (int i = 1; i < temp.Length; i++)
                    args[i - 1] = temp[i];

                result = String.Format(Properties.Resources.ResourceManager.GetString(temp[0]), args);
            }
            return result;
        }

        private void DCollectDebugLogs_Load(object sender, EventArgs e)
        {
            // This makes Esc act as the button, so it cancels too.
            this.CancelButton = this.btnCancel;
            this.bgworkerCollectLogs.RunWorkerAsync();
        }

        /// <summary>
        /// Setting DialogResult on a modal form closes it. While the worker is busy this cancels
        /// the worker and closes with Cancel.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (this.bgworkerCollectLogs.IsBusy)
            {
                this.bgworkerCollectLogs.CancelAsync();
                this.DialogResult = DialogResult.Cancel;
            }
            else
            {
                this.DialogResult = DialogResult.OK;
            }
        }
    }
}
