/*
 * Reads the platform's settings from appSettings through ConfigurationManager. A key that is
 * missing gives null.
 */
using System.Configuration;

namespace Fenlalio.CommonLibrary.Common
{
    public enum ApplicationNamesEnum
    {
        Service
    }

    /// <summary>
    /// The platform's settings, read from the application's appSettings.
    /// </summary>
    public static class CommonSettings
    {
        public static string ApplicationName
        {
            // Each get reads the configuration again, and the value is not cached.
            get { return ConfigurationManager.AppSettings["ApplicationName"]; }
        }

        public static string SystemCompanyCode
        {
            get { return ConfigurationManager.AppSettings["SystemCompanyCode"]; }
        }

        public static string SystemUserCode
        {
            get { return ConfigurationManager.AppSettings["SystemUserCode"]; }
        }
    }
}
