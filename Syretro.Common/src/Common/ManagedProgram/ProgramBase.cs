using System;
using System.Collections.Generic;
using Syretro.Common.Logging;

namespace Syretro.Common.ManagedProgram
{
    /// <summary>
    /// Base of every Syretro executable: holds the running program and its logger, and wraps the
    /// program's work so that unhandled exceptions and the final cleanup go through the overrides.
    /// </summary>
    public abstract class ProgramBase
    {
        private static ProgramBase _current;

        protected ProgramBase()
        {
            _current = this;
        }

        /// <summary>
        /// The last program object created in this process.
        /// </summary>
        public static ProgramBase Current
        {
            get { return _current; }
        }

        /// <summary>
        /// May stay null; logging then does nothing.
        /// </summary>
        public ILogger CurrentLogger { get; set; }

        public void Log(string message)
        {
            Log(message, LogMessageLevel.Normal);
        }

        public void Log(string message, LogMessageLevel level)
        {
            var logger = CurrentLogger;
            if (logger != null)
                logger.Log(message, level);
        }

        public int Run(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            try
            {
                return RunProgram(new List<string>(args ?? new string[0]));
            }
            catch (Exception ex)
            {
                if (!OnUnhandledException(ex))
                    throw;
                return GetStandardErrorExitCode();
            }
            finally
            {
                AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
                OnCleanup();
            }
        }

        /// <summary>
        /// The program's own work, called by Run with the command line as a list.
        /// </summary>
        protected abstract int RunProgram(List<string> argsList);

        public int GetStandardSuccessExitCode()
        {
            return 0;
        }

        public int GetStandardErrorExitCode()
        {
            return 1;
        }

        /// <summary>
        /// Returns true when the exception is handled; Run then returns the error exit code instead
        /// of rethrowing.
        /// </summary>
        public virtual bool OnUnhandledException(Exception ex)
        {
            return false;
        }

        protected virtual void OnCleanup()
        {
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception;
            if (ex != null)
                OnUnhandledException(ex);
        }
    }
}
