/*
 * A hidden tray form that shows, for each of four monitored apps, whether it is monitored and when
 * it last acknowledged, and that can start or stop the watchdog Windows service. The ClientPipe
 * created with the form receives the service's messages. Its status callback and install event run
 * on the pipe's read thread, so UpdateStatus marshals itself onto the UI thread. The form starts
 * invisible, and closing it by the user only hides it again. ExitApplication closes the pipe and
 * then ends the message loop. It is reached from the exit button, from the pipe's install event
 * and from a broadcast install message whose wParam is 0. Ctrl+A toggles the stop, log and exit
 * buttons, which start disabled.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.ServiceProcess;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace WatchdogTray
{  
	public class MainForm : System.Windows.Forms.Form
	{
        private NotifyIcon _trayIcon;
        private ContextMenu _trayMenu;
        private System.ComponentModel.IContainer components;
        private Button _startServiceButton;
        private Button _stopServiceButton;
        private Button _viewLogButton;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        private Label _velrevexMonitoredLabel;
        private Label _emailFaxMonitoredLabel;
        private Label _hostMonitoredLabel;
        private Label _logRecorderMonitoredLabel;
        private Label _velrevexAckTime;
        private Label _emailFaxAckTime;
        private Label _hostAckTime;
        private Label _logRecorderAckTime;
        private Button _exitButton;

        /// <summary>
        /// The ClientPipe constructor starts connecting on a background thread right away. Messages
        /// are only decoded once StartReceiving runs at the end of the form's constructor, after
        /// both handlers are attached.
        /// </summary>
        private ClientPipe _clientPipe = new ClientPipe();
    
        public MainForm()
        {
            InitializeComponent();

            //
            // The Menu stuff is for testing purposes only. Program 
            // is designed to stay minimized to the tray
            //
            _trayMenu = new ContextMenu();

            // Context menu entries: Start Service, Show and Hide.
            _trayMenu.MenuItems.Add("Start Service", new EventHandler(OnStartService));
            _trayMenu.MenuItems.Add("Show", new EventHandler(OnShow));
            _trayMenu.MenuItems.Add("Hide", new EventHandler(OnHide));

            // Create a tray icon.
            _trayIcon = new NotifyIcon();
            _trayIcon.Text = "VelreVex Watchdog";

            try
            {
                // The icon is loaded from the working directory. If the file is missing, a message
                // is shown and the exception is rethrown, so the constructor fails and
                // Application.Run never gets a form.
                _trayIcon.Icon = new Icon("watchdog.ico", 48, 48);
            }
            catch (FileNotFoundException)
            {
                MessageBox.Show("Watchdog.ico is missing");
                throw;
            }
            // Add menu to tray icon and show it.
            _trayIcon.ContextMenu = _trayMenu;
            // A click with any mouse button shows the form. A right click also opens the context
            // menu.
            _trayIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this._trayIcon_MouseClick);
            _trayIcon.Visible = true;

            // Both handlers must be attached before StartReceiving. Otherwise an early status or
            // install message would find no handler and be dropped.
            _clientPipe._updateStatusFunction = UpdateStatus;
            _clientPipe.OnGdInstallMessage    += OnGdInstallMessageHandler;
            _clientPipe.StartReceiving();
            
        }
        /// <summary>
        /// Capture the GD install message from the wp to shut down the app
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m) 
        {
            // UWM_GD_INSTALL_MSG is registered at run time, so it is compared here instead of used
            // as a case label. Only a wParam equal to INSTALL_CLOSE_APP (0) exits; other values
            // are passed on unchanged.
            if(m.Msg == (int)ClientPipe.UWM_GD_INSTALL_MSG) 
            {
                if((int)m.WParam == ClientPipe.INSTALL_CLOSE_APP) 
                {
                    // GD is closing
                    ExitApplication();
                }
            }
            // Every message reaches the base handler, including an install message that has just
            // started the exit.
            base.WndProc(ref m);
        }
        
        private delegate void UpdateStatusDelegate(Defs.StatusCodes code);

        public void OnGdInstallMessageHandler()
        {
            ExitApplication();
        }

        /// <summary>
        /// When called from the pipe's read thread, InvokeRequired is true. BeginInvoke queues the
        /// same call on the UI thread and returns without waiting, so reading continues.
        /// StartService and StopService call this directly on the UI thread.
        /// </summary>
        public void UpdateStatus(Defs.StatusCodes code)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new UpdateStatusDelegate(UpdateStatus), new object[] { code });
                return;
            }
            // The time is taken when the call runs on the UI thread. An acknowledgement shows it
            // as, for example, "14:05:09", and a busy one as "14:05:09 (busy)".
            string str = DateTime.Now.ToString("HH:mm:ss");

            switch (code)
            {
            case Defs.StatusCodes.StartMonitoringVelrevex:
                _velrevexMonitoredLabel.Text = "YES";
                break;

            case Defs.StatusCodes.StopMonitoringVelrevex:
                _velrevexMonitoredLabel.Text = "NO";
                break;

            // An acknowledgement also sets the monitored label to YES, so an ack that arrives
            // after a stop turns NO back into YES.
            case Defs.StatusCodes.VelrevexAcknowledged:
                _velrevexAckTime.Text      = str;
                _velrevexMonitoredLabel.Text = "YES";
                break;

            case Defs.StatusCodes.VelrevexAcknowledgedAndBusy:
                _velrevexAckTime.Text      = str + " (busy)";
                _velrevexMonitoredLabel.Text = "YES";
                break;


            case Defs.StatusCodes.StartMonitoringEmailFax:
                _emailFaxMonitoredLabel.Text = "YES";
                break;

            case Defs.StatusCodes.StopMonitoringEmailFax:
                _emailFaxMonitoredLabel.Text = "NO";
                break;

            case Defs.StatusCodes.EmailFaxAcknowledged:
                _emailFaxAckTime.Text       = str;
                _emailFaxMonitoredLabel.Text = "YES";
                break;

            case Defs.StatusCodes.EmailFaxAcknowledgedAndBusy:
                _emailFaxAckTime.Text       = str + " (busy)";
                _emailFaxMonitoredLabel.Text = "YES";
                break;

            case Defs.StatusCodes.StartMonitoringHost:
                _hostMonitoredLabel.Text = "YES";
                break;

            case Defs.StatusCodes.StopMonitoringHost:
                _hostMonitoredLabel.Text = "NO";
                break;

            case Defs.StatusCodes.HostAcknowledged:
                _hostAckTime.Text = str;
                _hostMonitoredLabel.Text = "YES";
                break;

            case Defs.StatusCodes.HostAcknowledgedAndBusy:
                _hostAckTime.Text = str + " (busy)";
                _hostMonitoredLabel.Text = "YES";
                break;

            case Defs.StatusCodes.StartMonitoringLogRecorder:
                _logRecorderMonitoredLabel.Text = "YES";
                break;

            case Defs.StatusCodes.StopMonitoringLogRecorder:
                _logRecorderMonitoredLabel.Text = "NO";
                break;

            case Defs.StatusCodes.LogRecorderAcknowledged:
                _logRecorderAckTime.Text = str;
                _logRecorderMonitoredLabel.Text = "YES";
                break;

            case Defs.StatusCodes.LogRecorderAcknowledgedAndBusy:
                _logRecorderAckTime.Text = str + " (busy)";
                _logRecorderMonitoredLabel.Text = "YES";
                break;

            // Clears all eight value labels. This happens for an unknown app or message from the
            // pipe, and after a service start or stop succeeds.
            case Defs.StatusCodes.Undefined:

                _velrevexMonitoredLabel.Text   = "N/A";
                _emailFaxMonitoredLabel.Text    = "N/A";
                _hostMonitoredLabel.Text        = "N/A";
                _logRecorderMonitoredLabel.Text = "N/A";

                _velrevexAckTime.Text          = "N/A";
                _emailFaxAckTime.Text           = "N/A";
                _hostAckTime.Text               = "N/A";
                _logRecorderAckTime.Text        = "N/A";
                break;
            }
        }

       
        public void _trayIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            ShowForm();
        }

        /// <summary>
        /// Shows the form centred and in front. OnHide or closing the window hides it again.
        /// </summary>
        private void ShowForm()
        {
            // This just bring to app to the foreground
            Visible = true;
            CenterToScreen();
            BringToFront();              
        }

        /// <summary>
        /// Hiding the form here, before the first show, keeps Application.Run from ever displaying
        /// it or giving it a taskbar button.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            Visible = false; 
            ShowInTaskbar = false;
            base.OnLoad(e);
        }


        private void OnExit(object sender, EventArgs e)
        {
            ExitApplication();
        }


        /// <summary>
        /// Close sets the pipe's exit flag before closing the stream. A blocked read that fails
        /// afterwards then ends the read thread instead of rethrowing. When called from the install
        /// event, this runs on that same read thread.
        /// </summary>
        private void ExitApplication()
        {
            _clientPipe.Close();
            Application.Exit();
        }
    
        private void OnStartService(object sender, EventArgs e)
        {
            StartService();
        }

        private void OnStopService(object sender, EventArgs e)
        {
            StopService();
        }



        /// <summary>
        /// The Start call raises InvalidOperationException when the service cannot be started, for
        /// example without admin rights. After a successful Start, the UI thread blocks for up to
        /// 10 seconds waiting for Running. On success the labels are reset to N/A; on timeout an
        /// error message is shown.
        /// </summary>
        private void StartService()
        {
            ServiceController serviceController = new ServiceController("CAREpoint Watchdog Service");

            if (serviceController.Status != ServiceControllerStatus.Running)
            {
                TimeSpan timeout = TimeSpan.FromSeconds(10);

                try
                {
                    serviceController.Start();
                }
                catch (System.InvalidOperationException)
                {
                    MessageBox.Show("You need to run this app with administrative priviledges to start a service.");
                    return;
                }

                try
                {
                    serviceController.WaitForStatus(ServiceControllerStatus.Running, timeout);
                    UpdateStatus(Defs.StatusCodes.Undefined);
                    MessageBox.Show("VelreVex Watchdog Service started successfully.");
                }
                catch (System.ServiceProcess.TimeoutException)
                {
                    MessageBox.Show("Error starting VelreVex Watchdog Service.!");
                }
            }
            else
            {
                MessageBox.Show("VelreVex Watchdog Service is already running.");
            }
        }

        /// <summary>
        /// Stop is attempted in any state other than Stopped, including StopPending or Paused. The
        /// failure and timeout handling mirrors StartService.
        /// </summary>
        private void StopService()
        {
            ServiceController serviceController = new ServiceController("CAREpoint Watchdog Service");

            if (serviceController.Status != ServiceControllerStatus.Stopped)
            {
                TimeSpan timeout = TimeSpan.FromSeconds(10);

                try
                {
                    serviceController.Stop();
                }
                catch (System.InvalidOperationException)
                {
                    MessageBox.Show("You need to run this app with administrative priviledges to stop a service.");
                    return;
                }

                try
                {
                    serviceController.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                    UpdateStatus(Defs.StatusCodes.Undefined);
                    MessageBox.Show("VelreVex Watchdog Service stopped successfully.");
                }
                catch (System.ServiceProcess.TimeoutException)
                {
                    MessageBox.Show("Error stopping VelreVex Watchdog Service.!");

                }
            }
            else
            {
                MessageBox.Show("VelreVex Watchdog Service is already stopped.");
            }
        }

        private void OnShow(object sender, EventArgs e)
        {
            ShowForm();
        }

        private void OnHide(object sender, EventArgs e)
        {
            Visible = false;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Only a user close, such as the window's close button, is cancelled, and it hides the
        /// form instead. Application.Exit closes with a different reason, so ExitApplication still
        /// ends the program.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                this.Visible = false;
                e.Cancel=true;
            }
        }

        private void _startServiceButton_Click(object sender, EventArgs e)
        {
            StartService();
        }

        private void _stopServiceButton_Click(object sender, EventArgs e)
        {
            StopService();
        }

        // This is here to enable the hidden buttons
        private void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview, set in InitializeComponent, lets the form see Ctrl+A even when a button
            // has focus. Each press flips all three buttons, so a second press disables them
            // again. The Start button is not affected.
            if ((e.Control == true) && (e.KeyCode == Keys.A))
            {
                _stopServiceButton.Enabled = !_stopServiceButton.Enabled;
                _viewLogButton.Enabled     = !_viewLogButton.Enabled;
                _exitButton.Enabled        = !_exitButton.Enabled;
            }
        }

        private void _viewLogButton_Click(object sender, EventArgs e)
        {
            // Opens the log file with whatever program the shell associates with it.
            System.Diagnostics.Process.Start(@"D:\Logs\Watchdog\Watchdog.log");
        }

        private void _exitButton_Click(object sender, EventArgs e)
        {
            ExitApplication();
        }

        /// <summary>
        ///Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            // Disposing the tray icon removes it from the notification area when the form is
            // disposed.
            if (disposing)
            {
                _trayIcon.Dispose();
            }

            base.Dispose(disposing);
        }


        /// <summary>
        /// Designer layout. Stop, View Log and Exit start disabled, every value label starts as
        /// N/A, and the form's close and key handlers are attached here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this._startServiceButton = new System.Windows.Forms.Button();
            this._stopServiceButton = new System.Windows.Forms.Button();
            this._viewLogButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this._velrevexMonitoredLabel = new System.Windows.Forms.Label();
            this._emailFaxMonitoredLabel = new System.Windows.Forms.Label();
            this._hostMonitoredLabel = new System.Windows.Forms.Label();
            this._logRecorderMonitoredLabel = new System.Windows.Forms.Label();
            this._velrevexAckTime = new System.Windows.Forms.Label();
            this._emailFaxAckTime = new System.Windows.Forms.Label();
            this._hostAckTime = new System.Windows.Forms.Label();
            this._logRecorderAckTime = new System.Windows.Forms.Label();
            this._exitButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _startServiceButton
            // 
            this._startServiceButton.Location = new System.Drawing.Point(53, 12);
            this._startServiceButton.Name = "_startServiceButton";
            this._startServiceButton.Size = new System.Drawing.Size(75, 23);
            this._startServiceButton.TabIndex = 0;
            this._startServiceButton.Text = "Start";
            this._startServiceButton.UseVisualStyleBackColor = true;
            this._startServiceButton.Click += new System.EventHandler(this._startServiceButton_Click);
            // 
            // _stopServiceButton
            // 
            this._stopServiceButton.Enabled = false;
            this._stopServiceButton.Location = new System.Drawing.Point(134, 12);
            this._stopServiceButton.Name = "_stopServiceButton";
            this._stopServiceButton.Size = new System.Drawing.Size(75, 23);
            this._stopServiceButton.TabIndex = 1;
            this._stopServiceButton.Text = "Stop";
            this._stopServiceButton.UseVisualStyleBackColor = true;
            this._stopServiceButton.Click += new System.EventHandler(this._stopServiceButton_Click);
            // 
            // _viewLogButton
            // 
            this._viewLogButton.Enabled = false;
            this._viewLogButton.Location = new System.Drawing.Point(53, 41);
            this._viewLogButton.Name = "_viewLogButton";
            this._viewLogButton.Size = new System.Drawing.Size(75, 23);
            this._viewLogButton.TabIndex = 2;
            this._viewLogButton.Text = "View Log";
            this._viewLogButton.UseVisualStyleBackColor = true;
            this._viewLogButton.Click += new System.EventHandler(this._viewLogButton_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(26, 95);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(62, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "VelreVex:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(33, 115);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(52, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "EmailFax:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(53, 135);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(32, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Host:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(10, 155);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(75, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "Log Recorder:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(99, 75);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(57, 13);
            this.label5.TabIndex = 7;
            this.label5.Text = "Monitored:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(177, 75);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(55, 13);
            this.label6.TabIndex = 8;
            this.label6.Text = "Ack Time:";
            // 
            // _velrevexMonitoredLabel
            // 
            this._velrevexMonitoredLabel.AutoSize = true;
            this._velrevexMonitoredLabel.Location = new System.Drawing.Point(99, 95);
            this._velrevexMonitoredLabel.Name = "_velrevexMonitoredLabel";
            this._velrevexMonitoredLabel.Size = new System.Drawing.Size(27, 13);
            this._velrevexMonitoredLabel.TabIndex = 9;
            this._velrevexMonitoredLabel.Text = "N/A";
            // 
            // _emailFaxMonitoredLabel
            // 
            this._emailFaxMonitoredLabel.AutoSize = true;
            this._emailFaxMonitoredLabel.Location = new System.Drawing.Point(99, 115);
            this._emailFaxMonitoredLabel.Name = "_emailFaxMonitoredLabel";
            this._emailFaxMonitoredLabel.Size = new System.Drawing.Size(27, 13);
            this._emailFaxMonitoredLabel.TabIndex = 10;
            this._emailFaxMonitoredLabel.Text = "N/A";
            // 
            // _hostMonitoredLabel
            // 
            this._hostMonitoredLabel.AutoSize = true;
            this._hostMonitoredLabel.Location = new System.Drawing.Point(99, 135);
            this._hostMonitoredLabel.Name = "_hostMonitoredLabel";
            this._hostMonitoredLabel.Size = new System.Drawing.Size(27, 13);
            this._hostMonitoredLabel.TabIndex = 11;
            this._hostMonitoredLabel.Text = "N/A";
            // 
            // _logRecorderMonitoredLabel
            // 
            this._logRecorderMonitoredLabel.AutoSize = true;
            this._logRecorderMonitoredLabel.Location = new System.Drawing.Point(99, 155);
            this._logRecorderMonitoredLabel.Name = "_logRecorderMonitoredLabel";
            this._logRecorderMonitoredLabel.Size = new System.Drawing.Size(27, 13);
            this._logRecorderMonitoredLabel.TabIndex = 12;
            this._logRecorderMonitoredLabel.Text = "N/A";
            // 
            // _velrevexAckTime
            // 
            this._velrevexAckTime.AutoSize = true;
            this._velrevexAckTime.Location = new System.Drawing.Point(177, 95);
            this._velrevexAckTime.Name = "_velrevexAckTime";
            this._velrevexAckTime.Size = new System.Drawing.Size(27, 13);
            this._velrevexAckTime.TabIndex = 13;
            this._velrevexAckTime.Text = "N/A";
            // 
            // _emailFaxAckTime
            // 
            this._emailFaxAckTime.AutoSize = true;
            this._emailFaxAckTime.Location = new System.Drawing.Point(177, 115);
            this._emailFaxAckTime.Name = "_emailFaxAckTime";
            this._emailFaxAckTime.Size = new System.Drawing.Size(27, 13);
            this._emailFaxAckTime.TabIndex = 14;
            this._emailFaxAckTime.Text = "N/A";
            // 
            // _hostAckTime
            // 
            this._hostAckTime.AutoSize = true;
            this._hostAckTime.Location = new System.Drawing.Point(177, 135);
            this._hostAckTime.Name = "_hostAckTime";
            this._hostAckTime.Size = new System.Drawing.Size(27, 13);
            this._hostAckTime.TabIndex = 15;
            this._hostAckTime.Text = "N/A";
            // 
            // _logRecorderAckTime
            // 
            this._logRecorderAckTime.AutoSize = true;
            this._logRecorderAckTime.Location = new System.Drawing.Point(177, 155);
            this._logRecorderAckTime.Name = "_logRecorderAckTime";
            this._logRecorderAckTime.Size = new System.Drawing.Size(27, 13);
            this._logRecorderAckTime.TabIndex = 16;
            this._logRecorderAckTime.Text = "N/A";
            // 
            // _exitButton
            // 
            this._exitButton.Enabled = false;
            this._exitButton.Location = new System.Drawing.Point(134, 41);
            this._exitButton.Name = "_exitButton";
            this._exitButton.Size = new System.Drawing.Size(75, 23);
            this._exitButton.TabIndex = 17;
            this._exitButton.Text = "Exit";
            this._exitButton.UseVisualStyleBackColor = true;
            this._exitButton.Click += new System.EventHandler(this._exitButton_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(262, 182);
            this.Controls.Add(this._exitButton);
            this.Controls.Add(this._logRecorderAckTime);
            this.Controls.Add(this._hostAckTime);
            this.Controls.Add(this._emailFaxAckTime);
            this.Controls.Add(this._velrevexAckTime);
            this.Controls.Add(this._logRecorderMonitoredLabel);
            this.Controls.Add(this._hostMonitoredLabel);
            this.Controls.Add(this._emailFaxMonitoredLabel);
            this.Controls.Add(this._velrevexMonitoredLabel);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this._viewLogButton);
            this.Controls.Add(this._stopServiceButton);
            this.Controls.Add(this._startServiceButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.Text = "CP Watchdog";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
	}
}
