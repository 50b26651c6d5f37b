/*
 * Shows one info window at a time, and that window closes itself. Instance creates the window on
 * first use and OnClosed clears it, so after each close the next access builds a new window. The
 * window merges the Expression.xaml resources, and a timer started when it loads closes it after
 * five seconds unless OK closes it first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace TeldeVia
{
    /// <summary>
    /// Interaction logic for InfoWindow.xaml
    /// </summary>
    public partial class InfoWindow : Window
    {
        static InfoWindow _instance;
        DispatcherTimer _autoCloseTimer;
        const int _autoCloseTime = 5;
        const string INFO_DIALOG_TITLE = "CAREpoint Instant Recall.";

        public static InfoWindow Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new InfoWindow(INFO_DIALOG_TITLE);
                return _instance;
            }
        }



        private InfoWindow(string title)
        {
            InitializeComponent();
            LoadExpression();
            this.Title = title;
        }

        void LoadExpression()
        {
            // Clearing first keeps Expression.xaml as the only merged dictionary.
            this.Resources.MergedDictionaries.Clear();
            Uri uri = new Uri("Expression.xaml", UriKind.Relative);
            ResourceDictionary resDic = Application.LoadComponent(uri) as ResourceDictionary;
            this.Resources.MergedDictionaries.Add(resDic);
        }

        public void SetInfoText(string infoText)
        {
            // set alignment first
            InfoTextBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;

            InfoTextBlock.Text = infoText;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {          
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The countdown starts on Loaded, once the window is shown, not when Instance creates
            // it.
            _autoCloseTimer = new DispatcherTimer();
            _autoCloseTimer.Interval = new TimeSpan(0, 0, _autoCloseTime);
            _autoCloseTimer.Tick += new EventHandler(_autoCloseTimer_Tick);
            _autoCloseTimer.Start();
        }

        void _autoCloseTimer_Tick(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // A closed WPF window cannot be shown again, so the reference is dropped and the next
            // Instance access builds a new window.
            _instance = null;
            // The timer exists only after Loaded; stopping it keeps it from calling Close again on
            // a window that is already closed.
            if (_autoCloseTimer != null)
                _autoCloseTimer.Stop(); 
        }
    }
}
