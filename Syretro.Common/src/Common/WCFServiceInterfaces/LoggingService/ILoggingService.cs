/*
 * WCF logging contract. Both operations are one-way, so Log and a threshold change return before
 * the service handles them, and no failure reaches the caller.
 */
using System.ServiceModel;
using Syretro.Common.Logging;

namespace Syretro.Common.WCFServiceInterfaces.LoggingService
{
    [ServiceContract(Namespace = "http://services.contracts.zenmelio.com/syretro", Name = "ILoggingService")]
    public interface ILoggingService
    {
        [OperationContract(Name = "Log", IsOneWay = true)]
        void Log(string source, string message, LogMessageLevel level);

        [OperationContract(Name = "SetLoggerTreshold", IsOneWay = true)]
        void SetLoggerTreshold(LogMessageLevel level);
    }
}
