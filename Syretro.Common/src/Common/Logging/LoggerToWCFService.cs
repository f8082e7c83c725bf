using System.ServiceModel;
using Syretro.Common.WCFHelpers;
using Syretro.Common.WCFServiceInterfaces.LoggingService;

namespace Syretro.Common.Logging
{
    /// <summary>
    /// A client's logger: sends each message, tagged with the client's source name, to the logging
    /// service of Syretro.Service. Messages are lost while the service cannot be reached.
    /// </summary>
    public class LoggerToWCFService : ILogger
    {
        private readonly string _source;
        private ChannelFactory<ILoggingService> _factory;
        private ILoggingService _channel;

        public LoggerToWCFService(string source)
        {
            _source = source;
        }

        public void Log(string message, LogMessageLevel level)
        {
            lock (this)
            {
                try
                {
                    if (_channel == null)
                    {
                        _factory = new ChannelFactory<ILoggingService>(
                            new NetNamedPipeBinding(NetNamedPipeSecurityMode.None),
                            WCFUri.GetLoggingServiceUri().FullAddress);
                        _channel = _factory.CreateChannel();
                    }
                    _channel.Log(_source, message, level);
                }
                catch
                {
                    // A faulted channel is dropped and opened anew with the next message.
                    if (_factory != null)
                        _factory.Abort();
                    _factory = null;
                    _channel = null;
                }
            }
        }
    }
}
