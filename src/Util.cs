namespace FenvoDor
{
    using log4net;
    using System;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Xml.Linq;

    internal static class Util
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static bool isTrialLicense = false;
        
        /// <summary>
        /// Changes only an existing add element that has a value attribute; a missing key is not
        /// added.
        /// </summary>
        public static void SetAppSetting(XDocument xml, string key, string value)
        {
            var _appSetting = xml.Descendants("appSettings").Descendants("add")
                .Select(appSetting => new { appSetting, xAttribute = appSetting.Attribute("key") })
                .Where(c => c.xAttribute != null && c.xAttribute.Value.Equals(key))
                .Select(c => c.appSetting)
                .FirstOrDefault();

            if (_appSetting != null)
            {
                var _valueAttribute = _appSetting.Attribute("value");
                if (_valueAttribute != null)
                    _valueAttribute.SetValue(value);
            }
        }

        /// <summary>
        /// Does nothing unless a previous GetLicensedUsers call marked the license as trial.
        /// </summary>
        public static bool IncrementAndCheckTrialRunCount()
        {       
            IncrementTrialRunCount();
            Log.Debug("Current usage of trial license = " + GetTrialRunCount());
            return TrialRunCountExceeded();
        }

        private static void IncrementTrialRunCount()
        {
            if (isTrialLicense)
            {
                int count = GetTrialRunCount();
                count++;
                SaveTrialRunCount(count);
            }
        }

        private static void SaveTrialRunCount(int count)
        {
            // Stores the count as Base64 of its UTF-8 digits, so 3 is saved as "Mw==".
            var encryptedCount = Convert.ToBase64String(Encoding.UTF8.GetBytes(count.ToString()));

            var xml = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            SetAppSetting(xml, "UnVuQ291bnQ=", encryptedCount);
            xml.Save(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            // ConfigurationManager caches appSettings; without the refresh the next read returns
            // the old count.
            ConfigurationManager.RefreshSection("appSettings");
        }

        private static int GetTrialRunCount()
        {
            try
            {
                string decryptedCount = Encoding.UTF8.GetString(Convert.FromBase64String(
                    System.Configuration.ConfigurationManager.AppSettings["UnVuQ291bnQ="]));

                if (!string.IsNullOrEmpty(decryptedCount))
                {
                    return Int32.Parse(decryptedCount);
                }                    
            }
            catch (Exception e)
            {
                Log.Error("Exception in " + e.TargetSite, e);
            }

            // A missing, empty or unreadable setting counts as 0 runs.
            return  0;
        }

        private static bool TrialRunCountExceeded()
        {
            // Exceeded from the 11th counted run on, since the count must be above 10.
            if (isTrialLicense && GetTrialRunCount() > 10)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static int GetLicensedUsers(string key)
        {
            try
            {
                // The key is Base64 of ASCII text containing "Users=N".
                byte[] data = Convert.FromBase64String(key);
                string decodedString = Encoding.ASCII.GetString(data);

                System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex("Users=(\\d+)");
                System.Text.RegularExpressions.Match match = rx.Match(decodedString);
                if (match.Success)
                {
                    int numUsers = Int32.Parse(match.Groups[1].Value);
                    // 100 users is the trial license, as written by CreateTrialLicense.
                    if (numUsers == 100)
                    {
                        isTrialLicense = true;
                    }
                    else
                    {
                        isTrialLicense = false;
                    }
                    return numUsers;
                }

                // \d+ cannot match a minus sign, so -1 needs its own pattern.
                rx = new System.Text.RegularExpressions.Regex("Users=-1");
                match = rx.Match(decodedString);
                if (match.Success)
                {
                    return -1;
                }
            }
            catch (Exception e)
            {
                Log.Error("Exception in " + e.TargetSite, e);
            }

            // Invalid Base64, an overflowing number or no match all give 0, and the trial flag
            // keeps its previous value.
            return 0;
        }

        public static string CreateTrialLicense()
        {
            string licenseKey = "Users=100";
            var encodedLicenseKeyBytes = Encoding.ASCII.GetBytes(licenseKey);
            var encodedLicenseKey = Convert.ToBase64String(encodedLicenseKeyBytes);

            return encodedLicenseKey;
        }

        public static string CreateOutputFolder(string selectedPath, string folder)
        {
            string folderToCreate = System.IO.Path.Combine(selectedPath, folder);
            // CreateDirectory does nothing if the folder already exists.
            System.IO.Directory.CreateDirectory(folderToCreate);
            return folderToCreate;
        }
    }
}
