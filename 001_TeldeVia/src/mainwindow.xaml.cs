/*
 * Runs the app's main window, which hides itself instead of closing, adds a "Settings..." entry to
 * its system menu and listens to its own window messages through WndProc. Two SingleInstance
 * messages drive it: one only sets _startInMiniView, and the activate message either opens the
 * audio control's mini view or shows this window. OnActivated also consumes that flag, and it
 * hides the window on the first activation. Picking the system-menu entry opens a password window,
 * and only a successful password switches to the Settings tab.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Runtime.InteropServices;

using NAudio.Wave;
using System.Windows.Markup;

namespace TeldeVia
{
    public partial class MainWindow : Window
    {
        #region Constructor, Destructor
        public MainWindow()
        {
            InitializeComponent();

            // Keeps _isInMiniMode in step with the audio control's mini-mode events; nothing else
            // in this class writes it.
            _audioControlWindow.MiniModeChanged += (isInMiniMode) => { _isInMiniMode = isInMiniMode; };
        }
        #endregion


        #region Semaphore Methods
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts on the Audio Control tab and subscribes so that finishing the settings
            // returns to that tab.
            SelectTab(TabPage.AudioController);
            _settingWindow.OnSettingsEntered += _settingWindow_OnSettingsEntered;
        }

        /// <summary>
        /// Compares the titles of all application windows exactly and returns true on the first
        /// match.
        /// </summary>
        private bool IsWindowOpened(string windowTitle)
        {
            foreach (Window win in Application.Current.Windows)
            {
                if (win.Title == windowTitle)
                    return true;
            }
            return false;
        }
        #endregion


        #region protected methods
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Ends the whole application once this window has really closed.
            Application.Current.Shutdown();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Cancelling turns every close request through this override into a hide, so the
            // window object survives and can be shown again.
            e.Cancel = true;
            Hide();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // _isFirstActivation is static, so this start-up hide happens once per process.
            if (_isFirstActivation)
            {
                Logger.Instance.AddToLog("First activation will hide the main window");
                Hide();
            }

            // A mini-view request that arrived through WndProc before activation is honoured here,
            // and it is then cleared so later activations behave normally.
            if (_startInMiniView)
                _audioControlWindow.ShowMiniView(false);

            _startInMiniView = false;
            _isFirstActivation = false;
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The system menu and the message hook need the native handle, which exists from this
            // point on.
            HandleSystemMenu();
        }
        
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == SingleInstance.UWM_IRP_OPEN_MINI_VIEW_MSG)
            {
                Logger.Instance.AddToLog("Received UWM_IRP_OPEN_MINI_VIEW_MSG");
                // This message only sets the flag; the mini view opens on the next activate
                // message or activation.
                _startInMiniView = true;
            }

            if (msg == SingleInstance.UWM_IRP_ACTIVATE_MSG)
            {
                Logger.Instance.AddToLog("Received UWM_IRP_ACTIVATE_MSG");

                // minimized window will not activate
                if(!IsActive)
                    WindowState = WindowState.Normal;

                // The mini view takes precedence over showing the main window, and clearing both
                // flags keeps OnActivated from hiding the window or reopening the mini view.
                if (_startInMiniView)
                {
                    _startInMiniView = false;
                    _isFirstActivation = false;
                    _audioControlWindow.ShowMiniView(false);
                }
                else
                {
                    Show();
                }
            }

            if (msg == WM_SYSCOMMAND)
            {
                // For WM_SYSCOMMAND, wParam carries the menu command ID; only the Settings item is
                // marked handled, so other system commands keep their default behaviour.
                int sysMenuID = wParam.ToInt32();
                if (sysMenuID == _SettingsSysMenuID)
                {
                    ShowPasswordWindow(true);
                    handled = true;
                }
            }

            // Returning zero with handled left false lets WPF process the message as usual.
            return IntPtr.Zero;
        }
        #endregion


        #region Private methods
        private void SelectTab(TabPage tabPage)
        {
            string headerText = "";
            switch (tabPage)
            {
                case TabPage.AudioController:
                    headerText = "Audio Control";
                    break;

                case TabPage.Settings:
                    headerText = "Settings";
                    break;
            }

            // Matches tabs by header text, so if no header equals headerText, the selection stays
            // unchanged.
            foreach (var item in _pagesTabControl.Items)
            {
                TabItem tabItem = item as TabItem;
                if (tabItem.Header.ToString() == headerText)
                {
                    _pagesTabControl.SelectedItem = tabItem;
                    return;
                }
            }
        }

        private void _settingWindow_OnSettingsEntered(bool success)
        {
            SelectTab(TabPage.AudioController);
        }

        private void ShowPasswordWindow(bool show)
        {
            if (show)
            {
                // Allows one password window at a time; a second Settings request only brings the
                // existing one forward.
                if (_passwordWindow != null)
                {
                    _passwordWindow.Activate();
                    return;
                }

                _passwordWindow = PasswordWindow.Instance;
                _passwordWindow.Closed += PasswordWindow_Closed;
                _passwordWindow.OnPasswordEntered += _passwordWindow_OnPasswordEntered;
                // With this window as owner, the password window stays above it.
                _passwordWindow.Owner = Window.GetWindow(this);

                _passwordWindow.Activate();
                if (!_passwordWindow.IsVisible)
                    _passwordWindow.Show();
            }
            else
            {
                if (_passwordWindow.IsVisible)
                {
                    _passwordWindow.Close();
                    // The Closed handler also clears this field, so both close paths leave
                    // _passwordWindow null for the next request.
                    _passwordWindow = null;
                }
            }
        }

        private void PasswordWindow_Closed(object sender, EventArgs e)
        {
            _passwordWindow = null;
        }

        private void _passwordWindow_OnPasswordEntered(bool success)
        {
            if (success)
            {
                // Only a successful password switches to the Settings tab and calls SetConfigFile.
                SelectTab(TabPage.Settings);
                _settingWindow.SetConfigFile();
            }
        }
        #endregion


        #region Properties
        public IntPtr Handle
        {
            // Builds a new helper on each read; the handle is zero until the window's source has
            // been initialized.
            get { return new WindowInteropHelper(this).Handle; }
        }
        #endregion


        #region UI Constants
        public const int WM_SYSCOMMAND = 0x0112;
        public const int MF_SEPARATOR = 0x00000800;
        public const int MF_BYPOSITION = 0x00000400;
        public const int MF_STRING = 0x00000000;
        /// <summary>
        /// Command ID of the added Settings item, matched against wParam in WndProc.
        /// </summary>
        public const int _SettingsSysMenuID = 1000;
        #endregion


        #region DLL imports
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        static extern bool InsertMenu(IntPtr hMenu, Int32 wPosition, Int32 wFlags, Int32 wIDNewItem, string lpNewItem);
        #endregion


        private void HandleSystemMenu()
        {
            ///////////////////////////////////////////
            //Get a handle to a copy of the form's system (window) menu
            IntPtr hSysMenu = GetSystemMenu(Handle, false);

            ///////////////////////////////////////////
            //Add a separator
            InsertMenu(hSysMenu, 5, MF_SEPARATOR | MF_BYPOSITION, 0,string.Empty);

            // Positions are zero-based, so the separator goes in slot 5 and Settings in slot 6 of
            // the system menu.
            InsertMenu(hSysMenu, 6, MF_BYPOSITION, _SettingsSysMenuID, "Settings...");

            HwndSource source = HwndSource.FromHwnd(Handle);
            // Routes every message for this window through WndProc.
            source.AddHook(new HwndSourceHook(WndProc));
        }

        private PasswordWindow _passwordWindow;
        /// <summary>
        /// _startInMiniView is set by the open-mini-view message and consumed by activation or the
        /// activate message.
        /// </summary>
        public bool _isInMiniMode, _startInMiniView;
        private static bool _isFirstActivation = true;
    }
}
