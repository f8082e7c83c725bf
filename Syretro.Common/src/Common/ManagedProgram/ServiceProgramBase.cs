using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Reflection;
using System.ServiceProcess;

namespace Syretro.Common.ManagedProgram
{
    /// <summary>
    /// A program that is a Windows service when the service control manager starts it, and a
    /// command-line tool otherwise (install, uninstall and the program's own flags).
    /// </summary>
    public abstract class ServiceProgramBase : ProgramBase
    {
        public const string InstallArgument = "--install";
        public const string UninstallArgument = "--uninstall";

        public abstract string ServiceName { get; }
        public abstract string Description { get; }
        public abstract ServiceStartType StartType { get; }

        public abstract int RunInInteractiveMode(List<string> argsList);
        public abstract int RunService(List<string> argsList);

        /// <summary>
        /// The service control manager starts the program without arguments and without a desktop;
        /// a user starts it from a console or with arguments. Mono reports no desktop even for a
        /// console, so arguments alone also select the interactive mode.
        /// </summary>
        protected override int RunProgram(List<string> argsList)
        {
            if (!Environment.UserInteractive && argsList.Count == 0)
                return RunService(argsList);

            if (argsList.Count == 1 && (argsList[0] == InstallArgument || argsList[0] == UninstallArgument))
            {
                var installer = CreateInstaller();
                if (argsList[0] == InstallArgument)
                    installer.Install(new Hashtable());
                else
                    installer.Uninstall(null);
                return GetStandardSuccessExitCode();
            }
            return RunInInteractiveMode(argsList);
        }

        private Installer CreateInstaller()
        {
            var installer = new TransactedInstaller();
            installer.Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            installer.Installers.Add(new ServiceInstaller
            {
                ServiceName = ServiceName,
                DisplayName = ServiceName,
                Description = Description,
                StartType = (ServiceStartMode)StartType
            });
            var path = Assembly.GetEntryAssembly().Location;
            installer.Context = new InstallContext(null, new[] { "/assemblypath=\"" + path + "\"" });
            return installer;
        }
    }
}
