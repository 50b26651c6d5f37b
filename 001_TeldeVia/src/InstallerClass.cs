/*
 * Hooks into the .NET setup installer to delete two files once installation finishes.
 * OnAfterInstall switches the current directory to this assembly's folder and deletes gd.ico and
 * installer_banner.jpg there if they are present. The other overrides only demand a security
 * permission and then call the base behavior.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Security.Permissions;
using TeldeVia;

namespace TeldeVia
{
    [RunInstaller(true)]
    public partial class InstallerClass : Installer
    {
        public InstallerClass()
        {
            InitializeComponent();
        }
        protected override void OnAfterInstall(System.Collections.IDictionary savedState)
        {
            try
            {
                base.OnAfterInstall(savedState);
                // The file names below are relative, so they resolve against this folder; this
                // changes the current directory for the whole install process.
                Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

                if (File.Exists("gd.ico"))
                {
                    File.Delete("gd.ico");
                }
                if (File.Exists("installer_banner.jpg"))
                {
                    File.Delete("installer_banner.jpg");
                }
            }
            catch (Exception ex)
            {
                // The error is written to the install log and then rethrown with its stack trace,
                // so installation fails instead of continuing.
                Context.LogMessage(ex.ToString());
                throw;
            }

        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Commit(System.Collections.IDictionary savedState)
        {
            base.Commit(savedState);
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Rollback(System.Collections.IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            base.Uninstall(savedState);
        }
    }
}
