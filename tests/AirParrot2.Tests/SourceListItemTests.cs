/*
 * Checks the labels that AirParrotSourceListItem builds for a source: displays and the extended
 * desktop add their resolution to the name, and application items switch between the application
 * name and the window name.
 */
using Xunit;

namespace AirParrot2.Tests
{
    public class SourceListItemTests
    {
        [Fact]
        public void DisplaysAndExtendedDesktopShowTheirResolution()
        {
            var display = new AirParrotSourceListItem { Name = "Display 2", SourceType = AirParrotSourceListItem.SourceTypes.Display, DisplayIndex = 1, DisplayResWidth = 1920, DisplayResHeight = 1080 };
            var extended = new AirParrotSourceListItem { Name = "Extended Desktop", SourceType = AirParrotSourceListItem.SourceTypes.ExtendedDesktop, DisplayResWidth = 1280, DisplayResHeight = 720 };

            Assert.Equal("Display 2 (1920 x 1080)", display.FullName);
            Assert.Equal("Extended Desktop (1280 x 720)", extended.FullName);
        }

        [Fact]
        public void ApplicationsShowTheirNameOrWindowName()
        {
            // ProcessID is not checked; FullName gives the application Name until
            // ApplicationShowWindowName is set, while DisplayName joins both names with " - ".
            var app = new AirParrotSourceListItem(new Squirrels.APApplication { Name = "Editor", WindowName = "notes.txt", ProcessID = 42 });

            Assert.Equal("Editor", app.FullName);
            Assert.Equal("Editor - notes.txt", app.DisplayName);
            app.ApplicationShowWindowName = true;
            Assert.Equal("notes.txt", app.FullName);
        }
    }
}
