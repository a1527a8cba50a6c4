/*
 * Tests how AirParrotRegistrySettings stores its values under the HKCU settings key and the Run
 * key. The helpers read and write raw values directly, both to check the stored form and to plant
 * bad or aged data. The shared fixture puts the touched values back afterwards.
 */
using System;
using Microsoft.Win32;
using SquirrelsWPFObjects;
using Xunit;

namespace AirParrot2.Tests
{
    [Collection("Machine state")]
    public class RegistrySettingsTests
    {
        /// <summary>
        /// Returns null when either the key or the value is missing.
        /// </summary>
        static object RawValue(string keyPath, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
            {
                return key?.GetValue(name);
            }
        }

        static void WriteRaw(string keyPath, string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                key.SetValue(name, value);
            }
        }

        [Fact]
        public void StoredLicenseKeyReadsBackAndBadStoredDataReadsNull()
        {
            AirParrotRegistrySettings.LicenseKey = "ABCDEF-123456\0";

            Assert.Equal("ABCDEF-123456\0", AirParrotRegistrySettings.LicenseKey);
            // The raw KH value must not show the key in plain text. Decrypted with the per-user
            // DPAPI helper, it is the key and a parseable timestamp joined by '|'.
            string stored = (string)RawValue(MachineState.SETTINGSKEY, "KH");
            Assert.DoesNotContain("ABCDEF", stored);
            string[] parts = SquirrelsEncryption.DecryptString(stored).Split('|');
            Assert.Equal("ABCDEF-123456\0", parts[0]);
            Assert.True(parts[1].TryParseDateTime(out DateTime? timestamp));

            AirParrotRegistrySettings.LicenseKey = "OTHER\0";
            // Encrypted text that has no '|' and timestamp must read back as null, not as the
            // planted text.
            WriteRaw(MachineState.SETTINGSKEY, "KH", SquirrelsEncryption.EncryptString("no timestamp"));
            Assert.Null(AirParrotRegistrySettings.LicenseKey);
        }

        [Fact]
        public void BLNeedsValidatedForThreeDaysAfterItIsSet()
        {
            // Setting false makes the getter report true, and setting true makes it report false
            // until the stored time is more than three days old.
            AirParrotRegistrySettings.BLNeedsValidated = false;
            Assert.True(AirParrotRegistrySettings.BLNeedsValidated);

            AirParrotRegistrySettings.BLNeedsValidated = true;
            Assert.False(AirParrotRegistrySettings.BLNeedsValidated);

            // blv holds Base64 of a time in the current culture's default ToString form. A time
            // written three days and one minute ago must read as due again.
            WriteRaw(MachineState.SETTINGSKEY, "blv", SquirrelsEncryption.EncodeToBase64(DateTime.Now.AddDays(-3).AddMinutes(-1).ToString()));
            Assert.True(AirParrotRegistrySettings.BLNeedsValidated);
        }

        [Fact]
        public void ForceExpireLicenseClearsKeyPhonedHomeAndBlv()
        {
            AirParrotRegistrySettings.LicenseKey = "ABCDEF-123456\0";
            AirParrotRegistrySettings.PhonedHome = true;
            AirParrotRegistrySettings.BLNeedsValidated = true;

            AirParrotRegistrySettings.ForceExpireLicense();

            Assert.Null(AirParrotRegistrySettings.LicenseKey);
            // The KH value is left as an empty string rather than deleted, and LicenseKey reads
            // that as null.
            Assert.Equal("", RawValue(MachineState.SETTINGSKEY, "KH"));
            Assert.False(AirParrotRegistrySettings.PhonedHome);
            Assert.True(AirParrotRegistrySettings.BLNeedsValidated);
        }

        [Fact]
        public void LaunchAtLoginIsOnOnlyForThisProgramsPath()
        {
            AirParrotRegistrySettings.LaunchAtLogin = true;
            Assert.True(AirParrotRegistrySettings.LaunchAtLogin);

            AirParrotRegistrySettings.LaunchAtLogin = false;
            // A Run entry under the program's name that points to a different executable must not
            // count as on.
            WriteRaw(MachineState.RUNKEY, "AirParrot2", @"C:\Other\AirParrot2.exe");
            Assert.False(AirParrotRegistrySettings.LaunchAtLogin);
        }

        [Fact]
        public void MissingUseLocalizationReadsTrue()
        {
            // With throwOnMissingValue set to false, this does nothing when the value is absent.
            // If the settings key itself is missing, key is null and the call is skipped.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(MachineState.SETTINGSKEY, true))
            {
                key?.DeleteValue("UseLocalization", false);
            }

            Assert.True(AirParrotRegistrySettings.UseLocalization);
        }
    }
}
