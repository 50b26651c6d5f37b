/*
 * Checks that OnAfterInstall removes gd.ico and installer_banner.jpg from the folder of the
 * program's assembly, after the test creates empty files there.
 */
using System.Collections;
using System.IO;
using Xunit;

namespace TeldeVia.Tests
{
    public class InstallerClassTests
    {
        /// <summary>
        /// The subclass exposes the protected OnAfterInstall to the test.
        /// </summary>
        class Installer : InstallerClass
        {
            public void RunAfterInstall()
            {
                OnAfterInstall(new Hashtable());
            }
        }

        [Fact]
        public void AfterInstallDeletesTheInstallersFilesBesideTheProgram()
        {
            string folder = Path.GetDirectoryName(typeof(InstallerClass).Assembly.Location);
            string currentDirectory = Directory.GetCurrentDirectory();
            File.WriteAllText(Path.Combine(folder, "gd.ico"), "");
            File.WriteAllText(Path.Combine(folder, "installer_banner.jpg"), "");
            try
            {
                new Installer().RunAfterInstall();
            }
            finally
            {
                // The working directory is put back even if the call throws, so later tests
                // resolve relative paths as before.
                Directory.SetCurrentDirectory(currentDirectory);
            }

            Assert.False(File.Exists(Path.Combine(folder, "gd.ico")));
            Assert.False(File.Exists(Path.Combine(folder, "installer_banner.jpg")));
        }
    }
}
