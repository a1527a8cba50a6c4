/*
 * Tests that an old settings file of key=value lines is migrated into AirParrotSettings. Each test
 * writes that file with WriteOldSettingsFile, calls CheckOldSettingsFile, and then reads the
 * results back from the static AirParrotSettings properties. The file and those properties are
 * shared machine state, so the class joins the "Machine state" collection and resets the app
 * folders in its constructor, which xUnit runs before every test.
 */
using System.IO;
using SquirrelsWPFObjects;
using Xunit;

namespace AirParrot2.Tests
{
    [Collection("Machine state")]
    public class SettingsMigrationTests
    {
        public SettingsMigrationTests(MachineState machine)
        {
            // NoFileOrAnEmptyOneReturnsFalse assumes no old file is present when it starts, so
            // this reset must happen before each test.
            machine.UseFreshAppFolders();
        }

        static void WriteOldSettingsFile(params string[] lines)
        {
            // File.WriteAllLines replaces any earlier file and writes one argument per line, so
            // calling it with no arguments leaves an empty file at that path.
            File.WriteAllLines(Path.Combine(SquirrelsWindowsEnvironment.GetDefaultOutputFileDirectory(false), SquirrelsSettings.SETTINGSFILENAME), lines);
        }

        [Fact]
        public void ValuesMoveIntoTheSettings()
        {
            // Several values here are unusable, and the asserts below check what they become: fast
            // gives a frame rate of 30, xx gives en, sometimes gives Off, and lowercase display
            // still maps to Display.
            WriteOldSettingsFile(
                "AdvancedLogging=v",
                "MaxFrameRate=fast",
                "MirroringQuality=3",
                "Force720p=True",
                "PreferredLanguage=xx",
                "Subtitles=sometimes",
                "SelectedSource_Name=Display 2",
                "SelectedSource_Type=display",
                "SelectedSource_DisplayIndex=1",
                "SelectedSource_DisplayResWidth=1920",
                "SelectedSource_DisplayResHeight=1080");

            Assert.True(AirParrotSettings.CheckOldSettingsFile());

            // The short value v is expected to map to Verbose, just as D maps to Debug in the next
            // test.
            Assert.Equal(Squirrels.LogLevel.Verbose, AirParrotSettings.LoggingLevel);
            Assert.Equal(30, AirParrotSettings.MaxFrameRate);
            Assert.Equal(3, AirParrotSettings.MirroringQuality);
            Assert.True(AirParrotSettings.Force720p);
            Assert.Equal("en", AirParrotSettings.PreferredLanguage);
            Assert.Equal(AirParrotSettings.SubtitleOptions.Off, AirParrotSettings.Subtitles);
            AirParrotSourceListItem source = AirParrotSettings.SelectedSource;
            Assert.Equal(AirParrotSourceListItem.SourceTypes.Display, source.SourceType);
            Assert.Equal("Display 2", source.Name);
            Assert.Equal(1, source.DisplayIndex);
            Assert.Equal(1920, source.DisplayResWidth);
            Assert.Equal(1080, source.DisplayResHeight);
        }

        [Fact]
        public void MediaSourceMovesWithItsFile()
        {
            // The type is upper case here and lower case in the first test, so both spellings must
            // be accepted.
            WriteOldSettingsFile(
                "AdvancedLogging=D",
                "SelectedSource_Name=Media",
                "SelectedSource_Type=MEDIA",
                "SelectedSource_MediaFileName=clip.mp4",
                @"SelectedSource_MediaFilePath=C:\Videos\clip.mp4");

            Assert.True(AirParrotSettings.CheckOldSettingsFile());

            Assert.Equal(Squirrels.LogLevel.Debug, AirParrotSettings.LoggingLevel);
            AirParrotSourceListItem source = AirParrotSettings.SelectedSource;
            Assert.Equal(AirParrotSourceListItem.SourceTypes.Media, source.SourceType);
            Assert.Equal("clip.mp4", source.MediaFileName);
            Assert.Equal(@"C:\Videos\clip.mp4", source.MediaFilePath);
        }

        [Fact]
        public void NoFileOrAnEmptyOneReturnsFalse()
        {
            Assert.False(AirParrotSettings.CheckOldSettingsFile());

            // An existing but empty file must also count as having nothing to migrate.
            WriteOldSettingsFile();
            Assert.False(AirParrotSettings.CheckOldSettingsFile());
        }
    }
}
