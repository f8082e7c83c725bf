/*
 * Carries one progress report from the file service callback to ProgressChanged handlers; both
 * values are set once in the constructor and are read-only afterwards.
 */
using System;

namespace Syretro.Common.WCFClients.FileService.EventArguments
{
    public class ProgressChangedEventArgs : EventArgs
    {
        public ProgressChangedEventArgs(double percent, TimeSpan eta)
        {
            Percent = percent;
            ETA = eta;
        }

        /// <summary>
        /// From 0 to 100.
        /// </summary>
        public double Percent { get; private set; }

        /// <summary>
        /// The time left.
        /// </summary>
        public TimeSpan ETA { get; private set; }
    }
}
