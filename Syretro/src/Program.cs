/*
 * Starts Syretro as a single-instance program. Main chooses a mutex-based instance check and a
 * logger named "Syretro", then hands control to the base class Run, which calls the overrides
 * here. The first instance builds and runs the App and returns its exit code. A later instance
 * just returns the standard success code, and arguments that arrive from outside go to
 * CommandLineArgsProcessor.
 */
using System;
using System.Collections.Generic;
using Syretro.Common.ManagedProgram;
using Syretro.Common.WCFHelpers;

namespace Syretro
{
    public class Program : SingleInstanceProgramBase
    {
        [System.STAThreadAttribute()]
		public static int Main(string[] args)
		{
            Program program = new Syretro.Program();
            // The implementation and logger are set before Run is called, so both are in place
            // when Run starts.
            program.ImplementationUsed = SingleInstanceImplementation.Mutex; 
            program.CurrentLogger = new Syretro.Common.Logging.LoggerToWCFService("Syretro");
            return program.Run(args);
        }

        public override string ProgramId
        {
		    get {
			     return "Syretro";
		    }
		    set {
			     throw new NotSupportedException("You cannot change program ID");
		    }
	    }

        public override string OtherProcessesExecutionLockingSemaphoreName
        {
		    get {
			     return "OtherProcessesExecutionLocking object";
		    }
		    set {
			     throw new NotSupportedException("You cannot change OtherProcessesExecutionLockingSemaphoreName");
		    }
	    }

        public override int RunFirstInstance(List<string> argsList)
        {
            var app = new App();
            app.InitializeComponent();
            return app.Run();
        }

        public override void OnExternalArgumentsArrived(string[] args)
        {

            CommandLineArgsProcessor.ProcessArgs(args);
        }

        public override int RunSecondInstance(List<string> argsList)
        {
            return GetStandardSuccessExitCode();
        }

        public override WCFUriBase GetSingleInstanceWcfUri(int processId)
        {
          // The process id is turned into its decimal string, so the service URI is keyed by that
          // string.
          return WCFUri.GetSingleInstanceServiceUri(processId.ToString());
        }

        public override bool OnUnhandledException(Exception ex)
        {

            //You can log the fatal exception here.
            Log(ex.ToString());
            return true;
        }

        public override string ForceFirstInstanceCommandLineArgument
        {
            get { return "/forcefirstinstance"; }
        }



    }
}
