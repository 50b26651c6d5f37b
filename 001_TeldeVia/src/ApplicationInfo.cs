/*
 * Reads identity values for the assembly that calls each getter, taken from its version and its
 * standard assembly attributes. The results therefore describe whichever assembly reads them, not
 * necessarily the one that holds this class. Each getter looks the attribute up again on every
 * call and returns an empty string when the attribute is missing, except Title, which falls back
 * to the file name.
 */
using System;
using System.IO;
using System.Reflection;

namespace TeldeVia
{
    public static class ApplicationInfo
    {
        public static Version Version 
        {
            get
            {
                Assembly assembly = Assembly.GetCallingAssembly();
                return assembly.GetName().Version;
            }
        }

        public static string Title 
        {
            get
            {
                object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0) 
                {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    if (titleAttribute.Title.Length > 0) 
                    {
                        return titleAttribute.Title;
                    }
                }
                return Path.GetFileNameWithoutExtension(Assembly.GetCallingAssembly().CodeBase);
            }
        }

        public static string ProductName 
        {
            get
            {
                object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length > 0) 
                {
                    // Only the first attribute is used, and its text is returned even if it is
                    // empty, unlike Title.
                    return ((AssemblyProductAttribute)attributes[0]).Product;
                }
                return "";
            }
        }

        public static string Description 
        {
            get
            {
                object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length > 0) 
                {
                    return ((AssemblyDescriptionAttribute)attributes[0]).Description;
                }
                return "";
            }
        }

        public static string CopyrightHolder 
        {
            get
            {
                object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length > 0) 
                {
                    return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
                }
                return "";
            }
        }

        public static string CompanyName 
        {
            get
            {
                object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length > 0) 
                {
                    return ((AssemblyCompanyAttribute)attributes[0]).Company;
                }
                return "";
            }
        }
    }
}
