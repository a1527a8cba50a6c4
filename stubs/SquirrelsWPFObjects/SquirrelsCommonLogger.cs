// Stand-in for the maker's SquirrelsWPFObjects library (not available): the library's logger,
// whose static instance a program replaces to receive the lines.
namespace SquirrelsWPFObjects
{
    public class SquirrelsCommonLogger
    {
        public enum SquirrelsCommonLoggingLevel { Normal, Debug, Verbose }

        public static SquirrelsCommonLogger LoggingInstance = new SquirrelsCommonLogger();

        public static void WriteLine(string logline)
        {
            WriteLine(logline, SquirrelsCommonLoggingLevel.Normal);
        }

        public static void WriteLine(string logline, SquirrelsCommonLoggingLevel level)
        {
            LoggingInstance?.Log(logline, level);
        }

        public virtual void Log(string logline, SquirrelsCommonLoggingLevel level)
        {
            System.Diagnostics.Debug.WriteLine(logline);
        }
    }
}
