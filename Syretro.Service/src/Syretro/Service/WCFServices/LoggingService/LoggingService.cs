/*
 * Forwards remote log calls and threshold changes to a text-file logger held as one shared
 * instance; when no logger is set, both operations do nothing.
 */
using Syretro.Common.WCFServiceInterfaces.LoggingService;
using System;
using System.ServiceModel;
using Syretro.Common.Logging;

namespace Syretro.Service.WCFServices.LoggingService {
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public class LoggingService : ILoggingService {
		private LoggerToTextFileWithMessageSource _currentLogger;

		public LoggingService(LoggerToTextFileWithMessageSource realLogger) {
			_currentLogger = realLogger;
		}

		public LoggerToTextFileWithMessageSource CurrentLogger {
			get { return _currentLogger; }
			set { _currentLogger = value; }
		}

		public void Log(string source, string message, LogMessageLevel level) {
			// The field is read into a local once, so a concurrent set of CurrentLogger to null
			// cannot cause a null call between the check and the use.
			LoggerToTextFileWithMessageSource logger = _currentLogger;
			if (logger != null) {
				logger.LogWithSource(source, message, level);
			}
		}

		public void SetLoggerTreshold(LogMessageLevel level) {
			var logger = _currentLogger;
			if (logger != null) {
				logger.LoggerTreshold = level;
			}
		}
	}
}
