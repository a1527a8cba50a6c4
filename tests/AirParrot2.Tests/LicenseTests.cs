/*
 * Tests the trial and licence-key rules through AirParrotLicense. Each trial test stores a start
 * with SquirrelsProgramData.StoreTrialStart in ConvertDateTimeToString's round-trip form, then
 * reads IsTrialExpired and TrialStartDate. The key tests check FormatLicense's output and how
 * CheckLicenseIsValid behaves with and without an engine instance.
 */
using System;
using SquirrelsWPFObjects;
using Xunit;

namespace AirParrot2.Tests
{
    [Collection("Machine state")]
    public class TrialTests
    {
        readonly MachineState Machine;

        /// <summary>
        /// xUnit builds a new class instance for each test, so this call gives every test its own
        /// AppName and therefore an empty folder for the trial file.
        /// </summary>
        public TrialTests(MachineState machine)
        {
            Machine = machine;
            Machine.UseFreshAppFolders();
        }

        [Fact]
        public void FirstReadWithNoStoredStartRecordsTodayAndIsNotExpired()
        {
            // The fresh folder has no trial file yet, so there is no start until IsTrialExpired is
            // first read.
            Assert.Null(SquirrelsProgramData.GetTrialStart());

            Assert.False(AirParrotLicense.IsTrialExpired);

            // Reading IsTrialExpired is expected to record today as the start and write it back in
            // the round-trip form.
            Assert.Equal(DateTime.Today, AirParrotLicense.TrialStartDate);
            Assert.Equal(DateTime.Today.ConvertDateTimeToString(), SquirrelsProgramData.GetTrialStart());
        }

        [Fact]
        public void StartWithinSevenDaysIsValidAndSetsTrialStartDate()
        {
            // Six days back is inside the seven-day window, so the stored value must come back
            // unchanged as TrialStartDate.
            DateTime start = DateTime.Today.AddDays(-6);
            SquirrelsProgramData.StoreTrialStart(start.ConvertDateTimeToString());

            Assert.False(AirParrotLicense.IsTrialExpired);
            Assert.Equal(start, AirParrotLicense.TrialStartDate);
        }

        [Fact]
        public void StartPastSevenDaysIsExpired()
        {
            // Measured from Now rather than Today, seven days and one minute back sits just beyond
            // the window.
            SquirrelsProgramData.StoreTrialStart(DateTime.Now.AddDays(-7).AddMinutes(-1).ConvertDateTimeToString());

            Assert.True(AirParrotLicense.IsTrialExpired);
        }

        [Theory]
        [InlineData(-1)]
        [InlineData(2)]
        public void StartOutsideTheAcceptedRangeIsInvalidAndExpired(int daysFromNow)
        {
            // The negative case uses a fixed start far in the past, and the case of two is a start
            // in the future. Both must read expired, and TrialStartDate must not take the stored
            // value.
            DateTime start = daysFromNow < 0 ? new DateTime(2015, 1, 31) : DateTime.Now.AddDays(daysFromNow);
            SquirrelsProgramData.StoreTrialStart(start.ConvertDateTimeToString());

            Assert.True(AirParrotLicense.IsTrialExpired);
            Assert.NotEqual(start, AirParrotLicense.TrialStartDate);
        }

        [Fact]
        public void ExpireTrialReadsExpired()
        {
            // A fresh folder starts a new trial, so it is not expired before ExpireTrial runs.
            Assert.False(AirParrotLicense.IsTrialExpired);

            AirParrotLicense.ExpireTrial();

            Assert.True(AirParrotLicense.IsTrialExpired);
        }
    }

    [Collection("Machine state")]
    public class LicenseKeyTests
    {
        /// <summary>
        /// Spaces are removed and the key ends with exactly one NUL. "AB CD-EF" gains a NUL,
        /// "ABCD-EF\0" keeps its own, and an empty key gives null.
        /// </summary>
        [Theory]
        [InlineData("AB CD-EF", "ABCD-EF\0")]
        [InlineData("ABCD-EF\0", "ABCD-EF\0")]
        [InlineData("", null)]
        public void FormatLicenseStripsSpacesAndEndsWithOneNul(string license, string expected)
        {
            Assert.Equal(expected, AirParrotLicense.FormatLicense(license));
        }

        [Fact]
        public void CheckLicenseIsValidNeedsTheEngineAndTheEngineAcceptsNoKey()
        {
            // With no engine instance the check throws NotImplementedException. With an instance,
            // neither an empty key nor a well-formed key is accepted.
            AirParrotLicense.AirParrotNativeInstance = null;
            Assert.Throws<NotImplementedException>(() => AirParrotLicense.CheckLicenseIsValid("ABCDEF-ABCDEF-ABCDEF-ABCDEF-ABCDEF-ABCDEF\0"));

            AirParrotLicense.AirParrotNativeInstance = new AirParrotNative.AirParrotNative();
            try
            {
                Assert.False(AirParrotLicense.CheckLicenseIsValid(""));
                Assert.False(AirParrotLicense.CheckLicenseIsValid("ABCDEF-ABCDEF-ABCDEF-ABCDEF-ABCDEF-ABCDEF\0"));
            }
            finally
            {
                // Resetting to null in finally keeps the instance from leaking into later tests in
                // the shared collection.
                AirParrotLicense.AirParrotNativeInstance = null;
            }
        }
    }
}
