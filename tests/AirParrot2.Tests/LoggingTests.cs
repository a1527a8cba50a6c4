/*
 * Checks that lines written through SquirrelsCommonLogger reach the Squirrels log file once
 * AirParrotCommonLogger is attached, filtered by Logger's level.
 */
using System.IO;
using SquirrelsWPFObjects;
using Xunit;

namespace AirParrot2.Tests
{
    [Collection("Machine state")]
    public class LoggingTests
    {
        [Fact]
        public void AtInfoNormalLinesReachTheLogAndVerboseOnesDoNot()
        {
            string logFile = Path.GetTempFileName();
            AirParrotCommonLogger.AttachCommonLoggingInstance();
            // At Info, a Verbose line ranks above the level and is dropped, while a Normal line is
            // expected to be written.
            Squirrels.Logger.Level = Squirrels.LogLevel.Info;
            Squirrels.Logger.LogFilePath = logFile;
            try
            {
                SquirrelsCommonLogger.WriteLine("a normal line");
                SquirrelsCommonLogger.WriteLine("a verbose line", SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Verbose);

                string log = File.ReadAllText(logFile);
                Assert.Contains("a normal line", log);
                Assert.DoesNotContain("a verbose line", log);
            }
            finally
            {
                // Clearing the path stops any later write before the temporary file is deleted.
                Squirrels.Logger.LogFilePath = null;
                File.Delete(logFile);
            }
        }
    }
}
