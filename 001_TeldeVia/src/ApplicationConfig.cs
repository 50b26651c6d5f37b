/*
 * Loads application settings from an XML file in the machine-wide application data folder into
 * static fields, and exposes them read-only through one instance that is created lazily. The first
 * read of Config runs the private constructor. It makes sure the folder exists, writes a file of
 * defaults if none is there, and then parses that file. ReloadConfigFile parses the same path
 * again later. Parsing first adds any missing elements and saves the file, then copies each
 * element's text into the static fields, so every caller sees the same values. The readyState flag
 * records whether the most recent folder, write or parse step succeeded.
 */
using System;
using System.IO;
using System.Xml;

namespace TeldeVia
{
    /// <summary>
    /// Every setting lives in a static field and the properties have getters only, so values change
    /// only when ParseConfigFile runs or DemoFilesPath substitutes its default.
    /// </summary>
    public class ApplicationConfig
    {
        /// <summary>
        /// Ends with a separator so the file name can be appended directly when building
        /// _configFilePath.
        /// </summary>
        private static string DEFAULT_CONFIG_FILE_PATH = 
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                "\\Northwind Systems\\Instant Recall\\";

        private static string _defaultDemoSoundFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                "\\Northwind Systems\\Instant Recall\\Demo\\";

        private const string DEFAULT_CONFIG_FILE_NAME = "InstantRecallConfig.xml";

        /// <summary>
        /// Set by CreateConfigFileDirectory, CreateDefaultConfigFile and ParseConfigFile, so it
        /// reflects only whichever of these ran last; the constructor never reads it.
        /// </summary>
        private static bool readyState = false;
        private static ApplicationConfig _applicationConfig = null;

        private static string CAREPOINT_CONFIG_XML = "CAREpoint_Instant_Recall_Configuration";
        private static string AUDIO_DEVICE_XML = "Audio_Device_Name";
        private static string AUDIO_DEVICE_OUTPUT_LEVEL_XML = "Audio_Device_Volume_Output_Level";
        private static string AUDIO_EXPORT_FORMAT_XML = "Audio_Export_Format";
        private static string DEMO_MODE_XML = "Demo_Mode";
        private static string DEMO_FILE_DIRECTORY_XML = "Demo_Files_Path";
        private static string ADMINISTRATOR_PASSWORD_XML = "Administrator_Password";
        private static string AUDIO_DEVICE_VENDOR_ID_XML = "AudioDevice_VendorID";
        private static string AUDIO_DEVICE_PRODUCT_ID_XML = "AudioDevice_ProductID";
        private static string CONFIG_VERSION_XML = "Version";

        private const string DEFAULT_ADMINSTRATOR_PASSWORD = "<DEFAULT_ADMIN_PASSWORD>";
        private const string DEFAULT_AUDIO_DEVICE_VENDOR_ID = "0D8C";
        private const string DEFAULT_AUDIO_DEVICE_PRODUCT_ID = "0103";
        private const string CURRENT_CONFIG_VERSION_ID = "1";

        /// <summary>
        /// Absolute XPath to the password element for use outside this class. It is built from
        /// literals because a const cannot refer to the static name fields above, so keep it in
        /// step if either name changes.
        /// </summary>
        public const string ADMINISTRATOR_PASSWORD_ELEMENT_XML = "/" + "CAREpoint_Instant_Recall_Configuration" +
                                                                 "/" + "Administrator_Password";
        private const int DEFAULT_AUDIO_OUTPUT_LEVEL = 60;

        /// <summary>
        /// Starts at the default so the property has a value even before a successful parse.
        /// </summary>
        private static int _audioOutputLevel = DEFAULT_AUDIO_OUTPUT_LEVEL;
        private static string _administratorPassword = DEFAULT_ADMINSTRATOR_PASSWORD;

        private static string _audioDeviceName;
        private static string _audioExportFormat;
        private static bool _demoMode;
        private static string _demoFilesPath;
        private static string _configFilePath;
        private static string _audioDeviceVendorID;
        private static string _audioDeviceProductID;
        private static int _version = 1;
        public int Version
        {
            get
            {
                return _version;
            }
        }

        public string AudioDeviceName
        {
            get
            {
                return _audioDeviceName;
            }
        }

        public int AudioOutputLevel
        {
            get 
            {
                return _audioOutputLevel;
            }
        }

        public string AudioExportFormat
        {
            get
            {
                return _audioExportFormat;
            }
        }

        public bool DemoMode
        {
            get
            {
                return _demoMode;
            }
        }

        /// <summary>
        /// Checks the folder on every read. A null, empty or missing path is replaced by the
        /// default demo folder, which is then created, and the field keeps that value until the
        /// next parse; the XML file itself is not changed.
        /// </summary>
        public string DemoFilesPath
        {
            get
            {
                if (!Directory.Exists(_demoFilesPath))
                {
                    _demoFilesPath = _defaultDemoSoundFilePath;
                    Directory.CreateDirectory(_demoFilesPath);
                }
                return _demoFilesPath;
            }
        }

        public string ConfigFilePath
        {
            get
            {
                return _configFilePath;
            }
        }

        public string AdministratorPassword
        {
            get
            {
                return _administratorPassword;
            }
        }

        public string AudioDeviceVendorID
        {
            get
            {
                return _audioDeviceVendorID;
            }
        }

        public string AudioDeviceProductID
        {
            get
            {
                return _audioDeviceProductID;
            }
        }

        /// <summary>
        /// Re-reads the path chosen at construction and discards the result; on failure, fields not
        /// yet assigned keep their earlier values.
        /// </summary>
        public void ReloadConfigFile()
        {
            ParseConfigFile(_configFilePath);
        }

        /// <summary>
        /// Order matters here: the folder must exist before the default file can be written, and
        /// the file must exist before parsing, since XmlDocument.Load throws on a missing file and
        /// the parse would only report false.
        /// </summary>
        private ApplicationConfig()
        {
            CreateConfigFileDirectory();

            _configFilePath = DEFAULT_CONFIG_FILE_PATH + DEFAULT_CONFIG_FILE_NAME;

            if (!File.Exists(_configFilePath))
            {
                CreateDefaultConfigFile(_configFilePath);
            }
            ParseConfigFile(_configFilePath);
        }

        /// <summary>
        /// Builds the instance on first access only; later reads return the same object without
        /// touching the file.
        /// </summary>
        public static ApplicationConfig Config
        {
            get
            {
                if (_applicationConfig == null)
                {
                    _applicationConfig = new ApplicationConfig();
                }
                return _applicationConfig;
            }
        }

        private static bool CreateConfigFileDirectory()
        {
            try
            {
                if (!Directory.Exists(DEFAULT_CONFIG_FILE_PATH))
                {
                    Directory.CreateDirectory(DEFAULT_CONFIG_FILE_PATH);
                }
                readyState = true;
            }
            catch (Exception)
            {
                readyState = false;
            }
            return readyState;
        }

        /// <summary>
        /// Writes a complete file with every setting at its default. The password goes through
        /// Crypto.EncryptText, matching the DecryptText call in ParseConfigFile. Any exception is
        /// swallowed and reported as false.
        /// </summary>
        private static bool CreateDefaultConfigFile(string configFile)
        {
            try
            {
                Crypto cryptor = new Crypto();

                if (!Directory.Exists(DEFAULT_CONFIG_FILE_PATH))
                {
                    Directory.CreateDirectory(DEFAULT_CONFIG_FILE_PATH);
                }

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.NewLineOnAttributes = true;

                XmlWriter writer = XmlWriter.Create(configFile, settings);

                writer.WriteStartDocument();
                writer.WriteStartElement(CAREPOINT_CONFIG_XML);
                writer.WriteElementString(CONFIG_VERSION_XML, CURRENT_CONFIG_VERSION_ID);
                writer.WriteElementString(AUDIO_DEVICE_XML, "USB Sound Device");
                writer.WriteElementString(AUDIO_DEVICE_OUTPUT_LEVEL_XML, string.Format("{0}", DEFAULT_AUDIO_OUTPUT_LEVEL));
                writer.WriteElementString(AUDIO_EXPORT_FORMAT_XML, "WAV");
                writer.WriteElementString(DEMO_MODE_XML, "Disable");
                writer.WriteElementString(DEMO_FILE_DIRECTORY_XML, _defaultDemoSoundFilePath);
                writer.WriteElementString(ADMINISTRATOR_PASSWORD_XML, cryptor.EncryptText(DEFAULT_ADMINSTRATOR_PASSWORD));
                writer.WriteElementString(AUDIO_DEVICE_VENDOR_ID_XML, DEFAULT_AUDIO_DEVICE_VENDOR_ID);
                writer.WriteElementString(AUDIO_DEVICE_PRODUCT_ID_XML, DEFAULT_AUDIO_DEVICE_PRODUCT_ID);
                writer.WriteEndDocument();

                writer.Flush();
                writer.Close();
                readyState = true;
            }
            catch (Exception)
            {
                readyState = false;
            }
            return readyState;
        }

        /// <summary>
        /// Works in three phases: it adds any missing elements, saves the file if anything was
        /// added, and then loads the values into the static fields. Any exception, including a
        /// missing or malformed file, returns false.
        /// </summary>
        private static bool ParseConfigFile(string configFile)
        {
            try
            {
                bool updateXMLDoc = false;
                Crypto cryptor = new Crypto();

                if (!Directory.Exists(DEFAULT_CONFIG_FILE_PATH))
                {
                    Directory.CreateDirectory(DEFAULT_CONFIG_FILE_PATH);
                }

                XmlDocument xDoc = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities that the file
                // references.
                xDoc.XmlResolver = null;
                xDoc.Load(configFile);

                // The //root//name pattern finds the element at any depth below the root. The
                // reads further down use xRoot.SelectSingleNode(name) and see only direct
                // children.
                if (xDoc.SelectSingleNode("//" + CAREPOINT_CONFIG_XML + "//" + CONFIG_VERSION_XML) == null)
                {
                    XmlElement versionElement = xDoc.CreateElement(CONFIG_VERSION_XML);
                    versionElement.InnerText = CURRENT_CONFIG_VERSION_ID;
                    // Insert it
                    xDoc.DocumentElement.AppendChild(versionElement);

                    // A file without a Version element has its existing password text passed
                    // through EncryptText once, and the Version element appended above marks the
                    // file so the next parse skips this step. This check runs before the
                    // missing-password check below, so a default password added there is encrypted
                    // exactly once.
                    XmlNode adminElement = xDoc.SelectSingleNode("//" + CAREPOINT_CONFIG_XML + "//" + ADMINISTRATOR_PASSWORD_XML);
                    if (adminElement != null)
                    {
                        adminElement.InnerText = cryptor.EncryptText(adminElement.InnerText);
                    }

                    updateXMLDoc = true;
                }

                // Check for other new XML configuration elements (xml changed in version "1") 
                if (xDoc.SelectSingleNode("//" + CAREPOINT_CONFIG_XML + "//" + DEMO_MODE_XML) == null)
                {
                    XmlElement addDemoElement = xDoc.CreateElement(DEMO_MODE_XML);
                    addDemoElement.InnerText = "Disable";
                    // Insert it
                    xDoc.DocumentElement.AppendChild(addDemoElement);
                    updateXMLDoc = true;
                }
                if (xDoc.SelectSingleNode("//" + CAREPOINT_CONFIG_XML + "//" + DEMO_FILE_DIRECTORY_XML) == null)
                {
                    XmlElement addFileDir = xDoc.CreateElement(DEMO_FILE_DIRECTORY_XML);
                    addFileDir.InnerText = _defaultDemoSoundFilePath;
                    // Insert it
                    xDoc.DocumentElement.AppendChild(addFileDir);
                    updateXMLDoc = true;
                }
                if (xDoc.SelectSingleNode("//" + CAREPOINT_CONFIG_XML + "//" + ADMINISTRATOR_PASSWORD_XML) == null)
                {
                    XmlElement addAdminPassword = xDoc.CreateElement(ADMINISTRATOR_PASSWORD_XML);
                    addAdminPassword.InnerText = cryptor.EncryptText(DEFAULT_ADMINSTRATOR_PASSWORD);
                    // Insert it
                    xDoc.DocumentElement.AppendChild(addAdminPassword);
                    updateXMLDoc = true;
                }

                if (xDoc.SelectSingleNode("//" + CAREPOINT_CONFIG_XML + "//" + AUDIO_DEVICE_VENDOR_ID_XML) == null)
                {
                    XmlElement audioDevVenIDElement = xDoc.CreateElement(AUDIO_DEVICE_VENDOR_ID_XML);
                    audioDevVenIDElement.InnerText = DEFAULT_AUDIO_DEVICE_VENDOR_ID;
                    // Insert it
                    xDoc.DocumentElement.AppendChild(audioDevVenIDElement);
                    updateXMLDoc = true;
                }

                if (xDoc.SelectSingleNode("//" + CAREPOINT_CONFIG_XML + "//" + AUDIO_DEVICE_PRODUCT_ID_XML) == null)
                {
                    XmlElement audioDevProductIDElement = xDoc.CreateElement(AUDIO_DEVICE_PRODUCT_ID_XML);
                    audioDevProductIDElement.InnerText = DEFAULT_AUDIO_DEVICE_PRODUCT_ID;
                    // Insert it
                    xDoc.DocumentElement.AppendChild(audioDevProductIDElement);
                    updateXMLDoc = true;
                }


                // The whole document is rewritten with a four-space indent, and only when at least
                // one element was added, so a complete file is left as it is.
                if (updateXMLDoc)
                {
                    XmlTextWriter xmlWriter = new XmlTextWriter(configFile, null);
                    xmlWriter.Formatting = Formatting.Indented;
                    xmlWriter.Indentation = 4;
                    xDoc.Save(xmlWriter);
                    xmlWriter.Close();
                }

                XmlElement xRoot = xDoc.DocumentElement;
                if (xRoot != null)
                {
                    _audioDeviceName = xRoot.SelectSingleNode(AUDIO_DEVICE_XML)?.InnerText;
                    
                    // TryParse fails on null (element absent) or on non-integer text. For example,
                    // "75" gives 75, while "" or "loud" falls back to 60. Any integer text is
                    // taken as written.
                    if (!int.TryParse(xRoot.SelectSingleNode(AUDIO_DEVICE_OUTPUT_LEVEL_XML)?.InnerText, out _audioOutputLevel))
                    {
                        _audioOutputLevel = DEFAULT_AUDIO_OUTPUT_LEVEL;
                    };

                    _audioExportFormat = xRoot.SelectSingleNode(AUDIO_EXPORT_FORMAT_XML)?.InnerText;
                    // Only the exact text "Enable" turns demo mode on; "Disable", "enable" or a
                    // missing element all give false.
                    _demoMode = xRoot.SelectSingleNode(DEMO_MODE_XML)?.InnerText == "Enable";
                    _demoFilesPath = xRoot.SelectSingleNode(DEMO_FILE_DIRECTORY_XML)?.InnerText;
                    // The stored text is decrypted before it is kept; when the element is absent,
                    // DecryptText receives null.
                    _administratorPassword = cryptor.DecryptText(xRoot.SelectSingleNode(ADMINISTRATOR_PASSWORD_XML)?.InnerText, "");
                    _audioDeviceVendorID = xRoot.SelectSingleNode(AUDIO_DEVICE_VENDOR_ID_XML)?.InnerText;
                    _audioDeviceProductID = xRoot.SelectSingleNode(AUDIO_DEVICE_PRODUCT_ID_XML)?.InnerText;

                    readyState = true;
                }
                else
                {
                    readyState = false;
                }
            }
            catch (Exception)
            {
                readyState = false;
            }
            return readyState;
        }
    }
}
