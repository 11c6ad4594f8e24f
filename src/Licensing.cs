/*
 * Checks a licensee name against a license key by recomputing the key from the name with an MD5
 * hash, and keeps the outcome in a static flag read through LicenseIsOk. VerifyStoredLicense
 * checks the pair saved in the registry, while VerifyNewLicense checks a newly entered pair and
 * saves it on success. LicenseIsOk reports false until one of these has accepted a key.
 */
using System;

namespace EvleTra.ActiveDirectoryJanitor
{
    public static class Licensing
    {
        /// <summary>
        /// Starts false and is set only by VerifyStoredLicense and VerifyNewLicense; it is not
        /// persisted, so each run must call VerifyStoredLicense to restore it.
        /// </summary>
        private static bool isOk;

        public static bool LicenseIsOk
        {
            get { return isOk; }
        }

        public static void VerifyStoredLicense()
        {
            // Both values fall back to an empty string when absent from both the user and machine
            // keys.
            var licenseKey = (string) SpecopsSoft.Settings.RegistryWrapper.GetRegistryValueFromUserOrMachine(@"Software\SpecopsSoft\Active Directory Janitor", "License Key", "");
            var licensee = (string) SpecopsSoft.Settings.RegistryWrapper.GetRegistryValueFromUserOrMachine(@"Software\SpecopsSoft\Active Directory Janitor", "Licensee", "");
            // With no stored key the flag keeps its prior value instead of being forced to false.
            if (!string.IsNullOrEmpty(licenseKey))
                isOk = VerifyLicense(licensee, licenseKey);
        }

        public static bool VerifyNewLicense(string licensee, string licenseKey)
        {
            // Plain case-sensitive string equality, so the key must match exactly, dashes and
            // upper case included.
            if (GenerateLicenseKey(licensee) == licenseKey)
            {
                // Writes to the user key only, although VerifyStoredLicense also reads the machine
                // key.
                SpecopsSoft.Settings.RegistryWrapper.SetUserRegistryValue(@"Software\SpecopsSoft\Active Directory Janitor", "License Key", licenseKey);
                SpecopsSoft.Settings.RegistryWrapper.SetUserRegistryValue(@"Software\SpecopsSoft\Active Directory Janitor", "Licensee", licensee);
                isOk = true;
                return true;
            }
            return false;
        }

        private static bool VerifyLicense(string licensee, string licenseKey)
        {
            return (GenerateLicenseKey(licensee) == licenseKey);
        }

        public static string GenerateLicenseKey(string licensee)
        {
            var secret = 1;
            // Substring throws ArgumentOutOfRangeException if the embedded string is shorter than
            // 35 characters.
            string internSecret = "YOUR-LICENSE-SECRET-PLACEHOLDER-GOES-HERE".Substring(3, 32);
            // The int secret is appended as the text "1", and a null licensee joins as an empty
            // string.
            var baseKey = licensee + secret + internSecret;
            var baseValue = System.Text.Encoding.UTF8.GetBytes(baseKey);
            var cryptoProvider = new System.Security.Cryptography.MD5CryptoServiceProvider();
            var result = cryptoProvider.ComputeHash(baseValue);
            // The 16-byte MD5 hash encodes to 24 Base64 characters whose last two are padding; the
            // fixed offsets all stay below 22 and give the form XXXX-XXXX-XXXX-XXXX-XXXX-XX, 29
            // characters long.
            string key =
                Convert.ToBase64String(result).ToUpperInvariant().Substring(0, 4) + "-" +
                Convert.ToBase64String(result).ToUpperInvariant().Substring(5, 4) + "-" +
                Convert.ToBase64String(result).ToUpperInvariant().Substring(9, 4) + "-" +
                Convert.ToBase64String(result).ToUpperInvariant().Substring(13, 4) + "-" +
                Convert.ToBase64String(result).ToUpperInvariant().Substring(17, 4) + "-" +
                Convert.ToBase64String(result).ToUpperInvariant().Substring(20, 2);
            // After upper-casing, these swaps mean a key never contains '/', '+', '1', '0', 'O' or
            // 'I'.
            key = key.Replace('/', 'G').Replace('+', 'D').Replace('1', 'T').Replace('0', 'W').Replace('O', 'C').Replace('I', 'A');
            return key;
        }
    }
}
