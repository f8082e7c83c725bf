using System;

namespace Syretro.Common.Helpers
{
    public class RequestCompletedEventArgs : EventArgs
    {
        public RequestCompletedEventArgs(bool successful)
        {
            Successful = successful;
        }

        /// <summary>
        /// False for a request that could not start, a network error, or a status outside 200 to
        /// 299.
        /// </summary>
        public bool Successful { get; private set; }
    }
}
