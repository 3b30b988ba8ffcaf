/*
 * Shows a modal dialog that collects SQL Server connection details through an embedded
 * ServerConnectionCtrl. It closes with OK only after a background connection test succeeds.
 * Clicking OK copies the control's values into a RecentConnection through the Connection getter,
 * shows a connecting panel and starts the test on a BackgroundWorker. The completion handler
 * either reports the error and re-enables OK, or stamps LastAccessTime and closes. A test still
 * running when OK or Cancel is clicked is abandoned: the worker is cancelled and replaced by a
 * fresh one wired to the same handlers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Zalbemex.DbTools.Common;
using Zalbemex.DbTools.Studio.ApplicationServices;
using Zalbemex.DbTools.Studio.Controls;
using Const=Zalbemex.DbTools.Studio.Properties.Resources;

namespace Zalbemex.DbTools.Studio.Forms
{
    public class ServerConnectionForm : Form
    {
        /// <summary>
        /// Set by a constructor or the setter, or created on first read of Connection; each read of
        /// the getter overwrites its fields from the control.
        /// </summary>
        private RecentConnection _connection;
        private IContainer components;
        private ServerConnectionCtrl serverConnectionCtrl1;
        private Button button1;
        private Button button2;
        private PictureBox pictureBox1;
        private BackgroundWorker connectionWorker;
        private Panel connectingPanel;
        private ProgressBar progressBar;
        private Label connectingLabel;

        /// <summary>
        /// Fills only the control's recent list; _connection stays null until Connection is read.
        /// </summary>
        public ServerConnectionForm(RecentConnection[] recentConnections)
        {
            InitializeComponent();
            serverConnectionCtrl1.RecentConnections = recentConnections;
        }

        /// <summary>
        /// A null conn leaves the control blank and _connection null.
        /// </summary>
        public ServerConnectionForm(RecentConnection conn)
        {
            InitializeComponent();
            if (conn != null)
            {
                _connection = conn;
                serverConnectionCtrl1.Connection = conn;
            }
        }


        internal string UserName
        {
            get
            {
                return serverConnectionCtrl1.UserName;
            }
        }

        internal string Password
        {
            get
            {
                return serverConnectionCtrl1.Password;
            }
        }

        internal AuthenticationMode AuthMode
        {
            get
            {
                return serverConnectionCtrl1.AuthMode;
            }
        }
        
        internal string ServerName
        {
            get
            {
                return serverConnectionCtrl1.ServerName;
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // A busy worker cannot be restarted, so it is cancelled and swapped for a new one; the
            // old worker then ends as cancelled and its result is ignored.
            if (connectionWorker.IsBusy)
            {
                connectionWorker.CancelAsync();
                connectionWorker = new BackgroundWorker();
                connectionWorker.WorkerSupportsCancellation = true;
                connectionWorker.DoWork += connectionWorker_DoWork;
                connectionWorker.RunWorkerCompleted += connectionWorker_RunWorkerCompleted;
            }

            // Reading Connection copies the on-screen values into _connection, so the test uses
            // what the user sees now.
            RecentConnection conn = this.Connection;
            connectingLabel.Text = string.Format("Connecting to {0}", conn.ServerName);
            progressBar.MarqueeAnimationSpeed = 75;
            connectingPanel.Visible = true;
            connectingPanel.BringToFront();
            // Disable the OK button
            button1.Enabled = false;
            // Pumps pending messages so the panel and label repaint before the test starts.
            Application.DoEvents();
            // The dialog stays open until the test succeeds: the OK button has no DialogResult of
            // its own, since setting one on a modal form closes it under Mono.
            connectionWorker.RunWorkerAsync(conn);
        }

        /// <summary>
        /// Runs off the UI thread; a failure is returned as a message rather than thrown, so an
        /// empty Result means the test passed.
        /// </summary>
        void connectionWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            string msg = string.Empty;
            try
            {
                RecentConnection conn = (RecentConnection)e.Argument;

                SqlServerTraceServices db = new SqlServerTraceServices();
                db.TestConnection(conn);
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }

            BackgroundWorker w = (BackgroundWorker)sender;
            // Checked only after TestConnection returns; a worker cancelled in the meantime
            // reports Cancelled instead of a result.
            if (w.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            e.Result = msg;
        }

        void connectionWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancelled results come from abandoned workers; the panel and OK button now belong to
            // the replacement, so nothing is touched.
            if (e.Cancelled)
            {
                return;
            }
            progressBar.MarqueeAnimationSpeed = 0;
            connectingPanel.SendToBack();
            connectingPanel.Visible = false;
            button1.Enabled = true;
            // Set only for exceptions that escape DoWork's try block.
            if (e.Error != null)
            {
                MessageBox.Show(string.Format(Strings.Error_ServerConnectionTest, e.Error.Message), Const.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            string msg = (string)e.Result;
            // A non-empty message is the text of the exception TestConnection threw.
            if (!string.IsNullOrEmpty(msg))
            {
                MessageBox.Show(string.Format(Strings.Error_ServerConnectionTest, msg), Const.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The getter reads the control again, so the stamped object carries the current
            // values; setting DialogResult and closing ends the modal loop.
            this.Connection.LastAccessTime = DateTime.Now;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// PasswordInRegistry receives the password only when the remember option is checked, and
        /// null otherwise.
        /// </summary>
        internal RecentConnection Connection
        {
            get
            {
                if (_connection == null)
                {
                    _connection = new RecentConnection();
                }
                _connection.ServerName = this.ServerName;
                _connection.Password = this.Password;
                _connection.UserName = this.UserName;
                _connection.AuthenticationMode = this.AuthMode;

                if (serverConnectionCtrl1.isRememberPassword)
                    _connection.PasswordInRegistry = this.Password;
                else
                    _connection.PasswordInRegistry = null; 
                
                return _connection;
            }
            set
            {
                _connection = value;
                serverConnectionCtrl1.Connection = value;
            }
        }

        internal bool ReadOnly
        {
            get { return serverConnectionCtrl1.ReadOnly; }
            set { serverConnectionCtrl1.ReadOnly = value; }
        }

        /// <summary>
        /// Forwards the form's Shown event to the control once the dialog is visible.
        /// </summary>
        private void ServerConnectionForm_Shown(object sender, EventArgs e)
        {
            serverConnectionCtrl1.OnShown();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // button2 is also the form's CancelButton, so Escape arrives here too.
            if (connectionWorker.IsBusy)
            {
                connectionWorker.CancelAsync();
                connectionWorker = new BackgroundWorker();
                connectionWorker.WorkerSupportsCancellation = true;
                connectionWorker.DoWork += connectionWorker_DoWork;
                connectionWorker.RunWorkerCompleted += connectionWorker_RunWorkerCompleted;
                // Hide the connecting panel, put it at the back, enable OK button
                connectingPanel.SendToBack();
                connectingPanel.Visible = false;
                button1.Enabled = true;
                // While a test runs, Cancel only abandons the test and keeps the dialog open.
            }
            else
            {
                // With no test running, this ends the modal dialog with Cancel.
                this.DialogResult = DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Releases the components container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// connectingPanel is added last, so it starts behind serverConnectionCtrl1 and is hidden;
        /// button1_Click brings it to the front over the control.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new Button();
            this.button2 = new Button();
            this.pictureBox1 = new PictureBox();
            this.serverConnectionCtrl1 = new ServerConnectionCtrl();
            this.connectionWorker = new BackgroundWorker();
            this.connectingPanel = new Panel();
            this.connectingLabel = new Label();
            this.progressBar = new ProgressBar();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.connectingPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button1.FlatStyle = FlatStyle.System;
            this.button1.Location = new Point(230, 216);
            this.button1.Name = "button1";
            this.button1.Size = new Size(75, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "OK";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button2.FlatStyle = FlatStyle.System;
            this.button2.Location = new Point(312, 216);
            this.button2.Name = "button2";
            this.button2.Size = new Size(75, 23);
            this.button2.TabIndex = 2;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.button2_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = Const.data_connection;
            this.pictureBox1.Location = new Point(12, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(48, 48);
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            // 
            // serverConnectionCtrl1
            // 
            this.serverConnectionCtrl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.serverConnectionCtrl1.Location = new Point(66, 5);
            this.serverConnectionCtrl1.Name = "serverConnectionCtrl1";
            this.serverConnectionCtrl1.Size = new Size(321, 205);
            this.serverConnectionCtrl1.TabIndex = 0;
            // 
            // connectionWorker
            // 
            this.connectionWorker.WorkerSupportsCancellation = true;
            this.connectionWorker.DoWork += new DoWorkEventHandler(this.connectionWorker_DoWork);
            this.connectionWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.connectionWorker_RunWorkerCompleted);
            // 
            // connectingPanel
            // 
            this.connectingPanel.Controls.Add(this.progressBar);
            this.connectingPanel.Controls.Add(this.connectingLabel);
            this.connectingPanel.Location = new Point(76, 12);
            this.connectingPanel.Name = "connectingPanel";
            this.connectingPanel.Size = new Size(311, 188);
            this.connectingPanel.TabIndex = 4;
            this.connectingPanel.Visible = false;
            // 
            // connectingLabel
            // 
            this.connectingLabel.AutoEllipsis = true;
            this.connectingLabel.Location = new Point(3, 38);
            this.connectingLabel.Name = "connectingLabel";
            this.connectingLabel.Size = new Size(305, 37);
            this.connectingLabel.TabIndex = 0;
            this.connectingLabel.Text = "Connecting to {0}...";
            this.connectingLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // progressBar
            // 
            this.progressBar.Location = new Point(3, 78);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(305, 23);
            this.progressBar.Style = ProgressBarStyle.Marquee;
            this.progressBar.TabIndex = 1;
            // 
            // ServerConnectionForm
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.button2;
            this.ClientSize = new Size(400, 244);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.serverConnectionCtrl1);
            this.Controls.Add(this.connectingPanel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ServerConnectionForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = " Connect to SQL Server";
            this.Shown += new EventHandler(this.ServerConnectionForm_Shown);
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.connectingPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
