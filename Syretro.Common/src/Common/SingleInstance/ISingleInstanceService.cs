/*
 * WCF contract: GetID waits for a reply, while SendArguments is one-way, so its callers get no
 * result.
 */
using System.ServiceModel;

namespace Syretro.Common.SingleInstance
{
    [ServiceContract]
    public interface ISingleInstanceService
    {
        [OperationContract]
        string GetID();

        [OperationContract(IsOneWay = true)]
        void SendArguments(string[] args);
    }
}
