/*
 * Calls the file service makes back into a client. Every operation is one-way, so the service does
 * not wait for the client to handle it. OnProgressChanged pairs a percent value with a TimeSpan,
 * and errors and special events each carry a Tuple of two strings.
 */
using System;
using System.ServiceModel;

namespace Syretro.Common.WCFServiceInterfaces.FileService
{
    [ServiceContract(Namespace = "http://services.contracts.zenmelio.com/syretro", Name = "IFileServiceCallback")]
    public interface IFileServiceCallback
    {
        [OperationContract(Name = "OnProcessStarted", IsOneWay = true)]
        void OnProcessStarted(string tempLocation);

        [OperationContract(Name = "OnProgressChanged", IsOneWay = true)]
        void OnProgressChanged(double percent, TimeSpan eta);

        [OperationContract(Name = "OnProcessFinished", IsOneWay = true)]
        void OnProcessFinished(bool result);

        [OperationContract(Name = "OnCalculatedSizeChanged", IsOneWay = true)]
        void OnCalculatedSizeChanged(long size);

        [OperationContract(Name = "OnSpecialEvent", IsOneWay = true)]
        void OnSpecialEvent(Tuple<string,string> args);

        [OperationContract(Name = "OnErrorOccured", IsOneWay = true)]
        void OnErrorOccured(Tuple<string, string> args);
    }
}
