/*
 * Windows service that starts two WCF hosts, logging and file access, when it starts and stops
 * them when it stops, logging each step through the running program. Both start and stop end by
 * recursively deleting the work directory. Session-change notifications keep the tracked session
 * id current and are rebroadcast as logon, logoff and lock events. While no logon has been seen,
 * CurrentSessionId falls back to the active console session.
 */
using System;
using System.IO;
using System.Security.Permissions;
using System.ServiceProcess;

using Syretro.Common.Logging;
using Syretro.Common.ManagedProgram;
using Syretro.Common.Helpers;
using Syretro.Service.WCFServices;

namespace Syretro.Service
{
    public partial class SyretroService : ServiceBase
    {
        #region Fields

        WCFHostsController _hostsController = new WCFHostsController();
        #endregion

        #region Ctor
        public SyretroService()
        {
            // -1 marks the session as unknown until a logon arrives or CurrentSessionId queries
            // the console session.
            _currentSessionId = -1;
            InitializeComponent();
            this.UserLoggedOff += (sessionId) => ReloadWindowsStationDesktopAccessIfCurrentSession();
            this.UserSessionLocked += (sessionId) => ReloadWindowsStationDesktopAccessIfCurrentSession();
        }
        #endregion

        #region Singleton implementation
        /// <summary>
        /// Created during type initialisation; Program.RunService hands this single instance to
        /// ServiceBase.Run.
        /// </summary>
        static readonly SyretroService _current = new SyretroService();
        public static SyretroService Current { get { return _current; } }
        #endregion

        #region Logic

        void ReloadWindowsStationDesktopAccessIfCurrentSession()
        {            
        }

        protected override void OnStart(string[] args)
        {
            ProgramBase.Current.Log("File Service.SyretroService.OnStart");

            // The logging host is started before the file host and is also stopped first in
            // OnStop.
            ProgramBase.Current.Log("Logger-Service.StartLoggingService(): " + _hostsController.StartLoggingService());
            ProgramBase.Current.Log("FileAccess-Service.StartFileService(): " + _hostsController.StartFileService());
            ProgramBase.Current.Log("File Service fully started");
            
            CleanUp();
        }

        protected override void OnStop()
        {
            ProgramBase.Current.Log("EncryptionService.OnStop");
            _hostsController.StopLoggingService();
            _hostsController.StopFileService();

            ProgramBase.Current.Log("File Service fully stopped");
            CleanUp();
        }


        //Temporary directory cleanup. Should not do harm and th simples way to remove any temporary EXEs
        public void CleanUp()
        {
            var workDirectory = new DirectoryInfo(WorkDirHelper.GetFullPath(""));
            try 
            { 
                // Deletes the whole directory recursively; any failure, such as a file still in
                // use, is swallowed.
                workDirectory.Delete(true); 
            }
            catch {}
        }


        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            ProgramBase.Current.Log("OnSessionChange: " + changeDescription.Reason + " session: " + changeDescription.SessionId, LogMessageLevel.Critical);
            // Reasons other than these three are only logged.
            switch (changeDescription.Reason)
            {
                case SessionChangeReason.SessionLock:
                    RaiseUserLockedSessionEvent(changeDescription.SessionId);
                    break;

                case SessionChangeReason.SessionLogoff:
                    // The id is cleared only when the tracked session logs off, so a logoff in
                    // another session keeps it.
                    if (_currentSessionId == changeDescription.SessionId)
                        _currentSessionId = -1;
                    RaiseUserLoggedOffEvent(changeDescription.SessionId);
                    break;

                case SessionChangeReason.SessionLogon:
                    // Each logon overwrites the tracked id, so the latest logon wins.
                    _currentSessionId = changeDescription.SessionId;
                    RaiseUserLoggedOnEvent(changeDescription.SessionId);
                    break;
            }
        }
        int _currentSessionId;
        public int CurrentSessionId
        {
            get
            {
                // Queried lazily while unknown; uint.MaxValue means no console session is
                // attached, which leaves -1 so the next read asks again.
                if (_currentSessionId < 0)
                {
                    var sessionId = Syretro.Common.Helpers.NativeCodeHelper.WTSGetActiveConsoleSessionId();
                    if (sessionId != uint.MaxValue)
                        _currentSessionId = (int)sessionId;
                }
                return _currentSessionId;
            }
        }

        /// <summary>
        /// Initialised with empty delegates so raising works with no subscribers attached.
        /// </summary>
        public event Action<int> UserLoggedOn = delegate{};
        void RaiseUserLoggedOnEvent(int sessionId) {UserLoggedOn(sessionId);}
        public event Action<int> UserLoggedOff = delegate { };
        void RaiseUserLoggedOffEvent(int sessionId) { UserLoggedOff(sessionId); }
        public event Action<int> UserSessionLocked = delegate { };
        void RaiseUserLockedSessionEvent(int sessionId) { UserSessionLocked(sessionId); }
        #endregion
    }
}
