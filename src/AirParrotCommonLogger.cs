/*
 * Routes log lines from the shared WPF library's logger into the app's own logger:
 * AttachCommonLoggingInstance installs an instance as the static LoggingInstance, and Log sends
 * Verbose to V, Debug to D and every other level to P.
 */
namespace AirParrot2 {
	public class AirParrotCommonLogger : SquirrelsWPFObjects.SquirrelsCommonLogger {
		public static void AttachCommonLoggingInstance() {
			SquirrelsWPFObjects.SquirrelsCommonLogger.LoggingInstance = new AirParrotCommonLogger();
		}
		public override void Log(string logline, SquirrelsWPFObjects.SquirrelsCommonLogger.SquirrelsCommonLoggingLevel level) {
			switch (level) {
				case SquirrelsWPFObjects.SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Verbose:
					Squirrels.Logger.V(logline);
					break;
				case SquirrelsWPFObjects.SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Debug:
					Squirrels.Logger.D(logline);
					break;
				default:
					Squirrels.Logger.P(logline);
					break;
			}
		}
	}
}
