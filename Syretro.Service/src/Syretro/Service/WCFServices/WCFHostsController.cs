/*
 * Keeps one WCF ServiceHost for the logging service and one for the file service. Both go through
 * the shared Start and Stop helpers, which take the field by ref so they can set or clear it.
 * Starting twice opens nothing new. A failed open is logged, the host is aborted and the field
 * cleared, so a later call tries again. Stop falls back to Abort when Close throws and clears the
 * field either way.
 */
using System.ServiceModel;
using Syretro.Common.ManagedProgram;
using Syretro.Common.WCFHelpers;

namespace Syretro.Service.WCFServices
{
    /// <summary>
    /// Opens and closes the service's two WCF hosts.
    /// </summary>
    public class WCFHostsController
    {
        private ServiceHost _loggingHost;
        private ServiceHost _fileHost;

        public WCFHostsController()
        {
        }

        public bool StartLoggingService()
        {
            return Start(ref _loggingHost, WCFHostParameters.GetLoggingServiceParameters());
        }

        public bool StartFileService()
        {
            return Start(ref _fileHost, WCFHostParameters.GetFileServiceParameters());
        }

        public void StopLoggingService()
        {
            Stop(ref _loggingHost);
        }

        public void StopFileService()
        {
            Stop(ref _fileHost);
        }

        /// <summary>
        /// Returns whether the host is open; a failure is logged and leaves no host behind.
        /// </summary>
        private static bool Start(ref ServiceHost host, WCFHostParametersBase parameters)
        {
            // The field is non-null only after a successful open, so a repeated start just reports
            // success.
            if (host != null)
                return true;
            try
            {
                host = parameters.CreateHost();
                host.Open();
                return true;
            }
            catch (System.Exception ex)
            {
                ProgramBase.Current.Log("Host at " + parameters.AssociatedWCFUri.FullAddress + " failed: " + ex.Message);
                // Host is still null when CreateHost itself threw; otherwise it is a half-opened
                // host that is aborted, not closed.
                if (host != null)
                    host.Abort();
                host = null;
                return false;
            }
        }

        private static void Stop(ref ServiceHost host)
        {
            if (host == null)
                return;
            try
            {
                host.Close();
            }
            catch
            {
                host.Abort();
            }
            host = null;
        }
    }
}
