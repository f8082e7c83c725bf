// Stand-in for the DMTracking tracking service client. The service is outside this project and is
// not rebuilt here: nothing is sent anywhere, and a call only hands back what the caller needs to go on.
using System;

namespace DMTracking.API
{
    public class TrackingFramework
    {
        private static readonly TrackingFramework current = new TrackingFramework();

        public static TrackingFramework Current
        {
            get { return current; }
        }

        /// <summary>
        /// Reports the application start; the stand-in has no service to report to.
        /// </summary>
        public void ApplicationStarted()
        {
        }

        /// <summary>
        /// Returns a Func&lt;string&gt; giving the id the caller puts in its link (here the application id itself).
        /// </summary>
        public object ApplicationStarted(int appId)
        {
            return new Func<string>(() => appId.ToString());
        }
    }
}
