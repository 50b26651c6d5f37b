using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace TeldeVia
{
    /// <summary>
    /// The Settings tab: shows the values ApplicationConfig reads from its file and saves changes
    /// back into that file.
    /// </summary>
    public partial class SettingWindow : UserControl
    {
        /// <summary>
        /// Absolute XPaths of the elements shown here. Like
        /// ApplicationConfig.ADMINISTRATOR_PASSWORD_ELEMENT_XML they repeat ApplicationConfig's
        /// root and element names, and must be kept in step with them.
        /// </summary>
        private const string ROOT_XML = "/CAREpoint_Instant_Recall_Configuration/";
        private const string AUDIO_DEVICE_ELEMENT_XML = ROOT_XML + "Audio_Device_Name";
        private const string AUDIO_DEVICE_OUTPUT_LEVEL_ELEMENT_XML = ROOT_XML + "Audio_Device_Volume_Output_Level";
        private const string AUDIO_EXPORT_FORMAT_ELEMENT_XML = ROOT_XML + "Audio_Export_Format";
        private const string DEMO_MODE_ELEMENT_XML = ROOT_XML + "Demo_Mode";
        private const string DEMO_FILE_DIRECTORY_ELEMENT_XML = ROOT_XML + "Demo_Files_Path";

        /// <summary>
        /// True after the changes were saved, false when the user cancelled.
        /// </summary>
        public event Action<bool> OnSettingsEntered;

        public SettingWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the fields from the configuration file and makes them usable until Save or Cancel.
        /// </summary>
        public void SetConfigFile()
        {
            ApplicationConfig config = ApplicationConfig.Config;
            config.ReloadConfigFile();
            AudioDeviceTextBox.Text = config.AudioDeviceName;
            OutputLevelTextBox.Text = config.AudioOutputLevel.ToString();
            ExportFormatTextBox.Text = config.AudioExportFormat;
            DemoModeCheckBox.IsChecked = config.DemoMode;
            DemoFilesPathTextBox.Text = config.DemoFilesPath;
            NewPasswordBox.Clear();
            IsEnabled = true;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string configFile = ApplicationConfig.Config.ConfigFilePath;
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.Load(configFile);
                xDoc.SelectSingleNode(AUDIO_DEVICE_ELEMENT_XML).InnerText = AudioDeviceTextBox.Text;
                xDoc.SelectSingleNode(AUDIO_DEVICE_OUTPUT_LEVEL_ELEMENT_XML).InnerText = OutputLevelTextBox.Text;
                xDoc.SelectSingleNode(AUDIO_EXPORT_FORMAT_ELEMENT_XML).InnerText = ExportFormatTextBox.Text;
                xDoc.SelectSingleNode(DEMO_MODE_ELEMENT_XML).InnerText = DemoModeCheckBox.IsChecked == true ? "Enable" : "Disable";
                xDoc.SelectSingleNode(DEMO_FILE_DIRECTORY_ELEMENT_XML).InnerText = DemoFilesPathTextBox.Text;
                // An empty password box keeps the current password.
                if (NewPasswordBox.Password.Length > 0)
                {
                    xDoc.SelectSingleNode(ApplicationConfig.ADMINISTRATOR_PASSWORD_ELEMENT_XML).InnerText = new Crypto().EncryptText(NewPasswordBox.Password);
                }
                xDoc.Save(configFile);
                ApplicationConfig.Config.ReloadConfigFile();
            }
            catch (Exception ex)
            {
                Logger.Instance.AddToLog(ex.Message, LOG_LEVEL.ERROR);
                MessageBox.Show("The settings could not be saved: " + ex.Message, "Settings");
                return;
            }

            NewPasswordBox.Clear();
            IsEnabled = false;
            OnSettingsEntered?.Invoke(true);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            NewPasswordBox.Clear();
            IsEnabled = false;
            OnSettingsEntered?.Invoke(false);
        }
    }
}
