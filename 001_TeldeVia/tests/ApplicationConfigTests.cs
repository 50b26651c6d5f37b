/*
 * Checks ApplicationConfig against its real file. It deletes the file and forces a fresh singleton
 * so the defaults get written. It then replaces the file with an older layout, reloads, and checks
 * both the upgraded file and the values read. The original text is saved first and written back in
 * finally, followed by a reload, so the shared singleton sees the original configuration again.
 */
using System.IO;
using System.Reflection;
using System.Xml;
using Xunit;

namespace TeldeVia.Tests
{
    public class ApplicationConfigTests
    {
        const string ROOT = "/CAREpoint_Instant_Recall_Configuration/";

        static XmlDocument Load(string path)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(path);
            return xml;
        }

        [Fact]
        public void CreatesItsFileWithDefaultsThenUpgradesAnOldFileAndReadsIt()
        {
            string path = ApplicationConfig.Config.ConfigFilePath;
            string saved = File.ReadAllText(path);
            try
            {
                File.Delete(path);
                // Clearing the private static instance by reflection makes the next Config read
                // build a new one, which creates the missing file.
                typeof(ApplicationConfig).GetField("_applicationConfig", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                ApplicationConfig config = ApplicationConfig.Config;

                XmlDocument xml = Load(path);
                Assert.Equal("1", xml.SelectSingleNode(ROOT + "Version").InnerText);
                Assert.False(config.DemoMode);
                Assert.Equal(60, config.AudioOutputLevel);
                string stored = xml.SelectSingleNode(ApplicationConfig.ADMINISTRATOR_PASSWORD_ELEMENT_XML).InnerText;
                // The stored password differs from the plain one and decrypts back to it.
                Assert.NotEqual(config.AdministratorPassword, stored);
                Assert.Equal(config.AdministratorPassword, new Crypto().DecryptText(stored, null));

                // The older layout: no version, a plain password, no demo or device id elements.
                File.WriteAllText(path, "<CAREpoint_Instant_Recall_Configuration><Audio_Device_Name>Speakers</Audio_Device_Name>" +
                    "<Audio_Device_Volume_Output_Level>loud</Audio_Device_Volume_Output_Level><Demo_Mode>Enable</Demo_Mode>" +
                    "<Administrator_Password>secret</Administrator_Password></CAREpoint_Instant_Recall_Configuration>");
                // Reloaded twice; the checks below hold after the second, so reloading an already
                // upgraded file must keep its values.
                config.ReloadConfigFile();
                config.ReloadConfigFile();

                xml = Load(path);
                Assert.NotNull(xml.SelectSingleNode(ROOT + "Version"));
                Assert.NotNull(xml.SelectSingleNode(ROOT + "Demo_Files_Path"));
                Assert.Equal("0D8C", xml.SelectSingleNode(ROOT + "AudioDevice_VendorID").InnerText);
                Assert.NotEqual("secret", xml.SelectSingleNode(ApplicationConfig.ADMINISTRATOR_PASSWORD_ELEMENT_XML).InnerText);
                Assert.Equal("secret", config.AdministratorPassword);
                Assert.Equal("Speakers", config.AudioDeviceName);
                // A non-numeric level falls back to 60, the default seen above.
                Assert.Equal(60, config.AudioOutputLevel);
                Assert.True(config.DemoMode);
            }
            finally
            {
                File.WriteAllText(path, saved);
                ApplicationConfig.Config.ReloadConfigFile();
            }
        }
    }
}
