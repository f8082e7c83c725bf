/*
 * Shared contract namespace strings; the operation one is also WCFUriBase's default endpoint tail.
 */
namespace Syretro.Common.WCFServiceInterfaces
{
    public class WCFServicesConstants
    {
        public const string ServiceContractNamespace = "http://services.contracts.zenmelio.example/syretro";
        public const string OperationContractNamespace = "http://operations.contracts.zenmelio.example/syretro";
    }
}
