using System;
using System.Windows;

namespace TeldeVia
{
    /// <summary>
    /// Asks for the administrator password before the Settings tab opens.
    /// </summary>
    public partial class PasswordWindow : Window
    {
        static PasswordWindow _instance;

        /// <summary>
        /// True when the typed password is the administrator password; an empty or wrong entry is
        /// told so in the window and gives false.
        /// </summary>
        public event Action<bool> OnPasswordEntered;

        public static PasswordWindow Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new PasswordWindow();
                return _instance;
            }
        }

        private PasswordWindow()
        {
            InitializeComponent();
            PasswordBox.Focus();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            bool success = false;
            if (PasswordBox.Password.Length == 0)
            {
                PasswordMessageText.Text = "Please enter the password.";
            }
            else if (PasswordBox.Password != ApplicationConfig.Config.AdministratorPassword)
            {
                PasswordMessageText.Text = "Wrong password.";
                PasswordBox.Clear();
            }
            else
            {
                success = true;
            }

            OnPasswordEntered?.Invoke(success);
            if (success)
            {
                Close();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            _instance = null;
        }
    }
}
