using System;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;

namespace BribeVio
{
    /// <summary>
    /// Static helpers: resource strings, and file work on the mail server under a Win32 logon of
    /// the stored account. The logon calls advapi32, so that part works on Windows only; elsewhere
    /// the logon fails and the file work is skipped.
    /// </summary>
    [ComVisible(false)]
    public class Utility
    {
        public const int LOGON32_LOGON_INTERACTIVE = 2;
        public const int LOGON32_PROVIDER_DEFAULT = 0;

        [DllImport("advapi32.dll")]
        public static extern int LogonUserA(string lpszUserName,
            string lpszDomain,
            string lpszPassword,
            int dwLogonType,
            int dwLogonProvider,
            ref IntPtr phToken);

        private static String resourceName = "SeldaraRes";
        private static CultureInfo culture = CultureInfo.CreateSpecificCulture("en");
        /// <summary>
        /// SeldaraRes.resources is read from the folder of this assembly.
        /// </summary>
        private static ResourceManager rm = ResourceManager.CreateFileBasedResourceManager(resourceName,
            Path.GetDirectoryName(typeof(Utility).Assembly.Location), null);

        public static void SetResource(string curtCultureNm)
        {
            culture = CultureInfo.CreateSpecificCulture(curtCultureNm);
        }

        public static string GetString(string key)
        {
            return rm.GetString(key, culture);
        }

        /// <summary>
        /// Runs the work as the given account; false when the logon fails.
        /// </summary>
        private static bool RunAs(String domain, String userName, String password, Action work)
        {
            IntPtr token = IntPtr.Zero;
            try
            {
                if (LogonUserA(userName, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, ref token) == 0)
                {
                    return false;
                }
                using (SafeAccessTokenHandle handle = new SafeAccessTokenHandle(token))
                {
                    WindowsIdentity.RunImpersonated(handle, work);
                }
                return true;
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("Utility logon of " + domain + "\\" + userName + " Exception:", ex);
                return false;
            }
        }

        public static bool ValidateUser(String domain, String userName, String password)
        {
            return RunAs(domain, userName, password, delegate () { });
        }

        /// <summary>
        /// Deletes the temporary log folder of the recovery on the mail server.
        /// </summary>
        public static bool CreateDelete(String domain, String userName, String password, String serverName)
        {
            return RunAs(domain, userName, password, delegate ()
            {
                if (Controller.tempLogFolderPath != "" && Directory.Exists(Controller.tempLogFolderPath))
                {
                    Directory.Delete(Controller.tempLogFolderPath, true);
                }
            });
        }

        /// <summary>
        /// Deletes the recovery database's log folder and EDB file on the mail server.
        /// </summary>
        public static bool CreateDelete(String domain, String userName, String password, String serverName,
            String logFolderPath, String edbFilePath)
        {
            return RunAs(domain, userName, password, delegate ()
            {
                if (logFolderPath != "" && Directory.Exists(logFolderPath))
                {
                    Directory.Delete(logFolderPath, true);
                }
                if (edbFilePath != "" && File.Exists(edbFilePath))
                {
                    File.Delete(edbFilePath);
                }
            });
        }

        /// <summary>
        /// Deletes what mounting left beside the EDB file and logs: checkpoint, reserve log and
        /// temporary files. The EDB file and the logs stay.
        /// </summary>
        public static bool CleanDatabaseFolder(String domain, String userName, String password, String serverName,
            String edbFilePath, String logFolderPath)
        {
            return RunAs(domain, userName, password, delegate ()
            {
                foreach (string folder in new[] { Path.GetDirectoryName(edbFilePath), logFolderPath })
                {
                    if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                    {
                        foreach (string pattern in new[] { "*.chk", "*.jrs", "tmp.edb" })
                        {
                            foreach (string file in Directory.GetFiles(folder, pattern))
                            {
                                File.Delete(file);
                            }
                        }
                    }
                }
            });
        }
    }
}
