/*
 * Runs the program as a single instance through SingleInstanceProgramBase. Main configures the WCF
 * single-instance mode and a logger that writes to a WCF service, then hands the arguments to Run.
 * The overrides supply a fixed program id, semaphore name, force-first argument and per-process
 * WCF URI. The first instance starts the WPF App. Arguments arriving from another process go to
 * CommandLineArgsProcessor, and a second instance only returns the success code.
 */
using System;
using System.Security.Principal;
using System.Windows;
using Syretro.Common;
using Syretro.Common.Localization;
using Syretro.Common.Logging;
using Syretro.Common.ManagedProgram;
using Syretro.Common.Serialization;
using Syretro.Common.Utils;
using Syretro.Contracts;
using Syretro.Navigation;

namespace Syretro
{
    public class Program : SingleInstanceProgramBase
    {
        #region Protected Members

        /// <summary>
        /// Entry point which runs the program with the command line
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            Program program = new Program()
            {
                ImplementationUsed = SingleInstanceImplementation.SingleInstanceServiceWCF,
                CurrentLogger = new LoggerToWCFService(@"SyretroClientService/ClientProgramLoggerService.svc")
            };
            return program.Run(args);
        }

        /// <summary>
        /// The id is fixed to the application name, and any attempt to set it throws.
        /// </summary>
        public override string ProgramId { get { return App.Name; } set { throw new NotSupportedException("The program id cannot be set."); } }

        public override string OtherProcessesExecutionLockingSemaphoreName
        {
            get { return "SyretroSingleInstanceSemaphore"; }
            set { throw new NotSupportedException("The semaphore name cannot be set."); }
        }

        public override string ForceFirstInstanceCommandLineArgument
        {
            get { return "enc1"; }
        }

        public override int RunFirstInstance(System.Collections.Generic.List<string> argsList)
        {
            App application = new App();
            // Loads App.xaml's markup before Run starts the message loop; Run returns the exit
            // code when the application shuts down.
            application.InitializeComponent();
            return application.Run();
        }

        public override void OnExternalArgumentsArrived(string[] args)
        {
            // Handles arguments from a later launch the same way the first instance handles its
            // own at startup.
            CommandLineArgsProcessor.ProcessArgs(args);
        }

        public override int RunSecondInstance(System.Collections.Generic.List<string> argsList)
        {
            return GetStandardSuccessExitCode();
        }

        public override Syretro.Common.WCFHelpers.WCFUriBase GetSingleInstanceWcfUri(int processId)
        {
            return Syretro.Common.WCFHelpers.WCFUri.GetSingleInstanceServiceUri(processId.ToString());
        }

        public override bool OnUnhandledException(Exception ex)
        {
            // Logs the full exception text, including the stack trace, through the configured
            // logger before returning true.
            Log(ex.ToString());

            return true;
        }

        #endregion Protected Members
    }
}
