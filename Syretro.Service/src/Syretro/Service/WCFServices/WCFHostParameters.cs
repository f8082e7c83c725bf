/*
 * Builds the hosting parameters for two named-pipe services on first request and caches them in
 * static fields, so later calls return the same object. The logging service is hosted as one
 * prebuilt instance, while the file service is given only its type, so the host creates instances
 * as its service behaviour says.
 */
using System;
using System.Net.Security;
using System.ServiceModel;
using System.Xml;
using Syretro.Common.Logging;
using Syretro.Common.ManagedProgram;
using Syretro.Common.WCFHelpers;
using Syretro.Common.WCFServiceInterfaces.FileService;
using Syretro.Common.WCFServiceInterfaces.LoggingService;

namespace Syretro.Service.WCFServices {
	public class WCFHostParameters : WCFHostParametersBase {
		private static WCFHostParameters _loggingServiceParameters;
		private static WCFHostParameters _fileServiceParameters;

		public WCFHostParameters() {
		}

		public static WCFHostParameters GetLoggingServiceParameters() {
			if (_loggingServiceParameters == null) {
				//Create the binding
				NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
				// Transport security is off and the reader quotas below are at their maximum, so
				// message size and depth are not limited by the reader.
				binding.Security.Transport.ProtectionLevel = ProtectionLevel.None;
				binding.MaxConnections = 100;
				binding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
				// An idle session with no incoming message for an hour is closed.
				binding.ReceiveTimeout = TimeSpan.FromHours(1);

				// The "as" cast yields null when the program's logger is another type, and
				// LoggingService then ignores its calls.
				LoggingService.LoggingService loggingService = new LoggingService.LoggingService(ProgramBase.Current.CurrentLogger as LoggerToTextFileWithMessageSource);

				_loggingServiceParameters = new WCFHostParameters() {
					HostBinding = binding,
					AssociatedWCFUri = WCFUri.GetLoggingServiceUri(),
					ContractType = typeof (ILoggingService),
					ServiceType = typeof (LoggingService.LoggingService),
					ServiceSingletonInstance = loggingService
				};
			}

			return _loggingServiceParameters;
		}

		public static WCFHostParameters GetFileServiceParameters() {
			if (_fileServiceParameters == null) {
				//Create the binding
				NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
				binding.Security.Transport.ProtectionLevel = ProtectionLevel.None;
				binding.MaxConnections = 100;
				binding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
				// Four hours without a message before an idle file session is closed, and ten
				// minutes for open, close and send.
				binding.ReceiveTimeout = TimeSpan.FromHours(4);
				binding.CloseTimeout = TimeSpan.FromMinutes(10);
				binding.SendTimeout = TimeSpan.FromMinutes(10);
				binding.OpenTimeout = TimeSpan.FromMinutes(10);
				// Buffer and message limits are raised to Int32.MaxValue so large messages are not
				// rejected for size.
				binding.MaxBufferSize = Int32.MaxValue;
				binding.MaxReceivedMessageSize = Int32.MaxValue;
				binding.MaxBufferPoolSize = Int32.MaxValue;

				// No singleton instance is set, so each client session gets its own FileService.
				_fileServiceParameters = new WCFHostParameters() {
					HostBinding = binding,
					AssociatedWCFUri = WCFUri.GetFileServiceUri(),
					ContractType = typeof (IFileService),
					ServiceType = typeof (FileService.FileService)
				};
			}

			return _fileServiceParameters;
		}
	}
}
