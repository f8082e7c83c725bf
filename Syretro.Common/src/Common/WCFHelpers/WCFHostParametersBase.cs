using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Syretro.Common.WCFHelpers
{
    /// <summary>
    /// What a WCF host needs: the binding, the address, the contract and the service, given either
    /// as a type (one instance per session) or as one ready instance.
    /// </summary>
    public class WCFHostParametersBase
    {
        public WCFHostParametersBase()
        {
        }

        public Binding HostBinding { get; set; }
        public WCFUriBase AssociatedWCFUri { get; set; }
        public Type ContractType { get; set; }
        public Type ServiceType { get; set; }
        public object ServiceSingletonInstance { get; set; }

        /// <summary>
        /// A host with one endpoint at AssociatedWCFUri's full address; it is not opened yet.
        /// </summary>
        public ServiceHost CreateHost()
        {
            var host = ServiceSingletonInstance != null
                ? new ServiceHost(ServiceSingletonInstance)
                : new ServiceHost(ServiceType);
            host.AddServiceEndpoint(ContractType, HostBinding, AssociatedWCFUri.FullAddress);
            return host;
        }
    }
}
