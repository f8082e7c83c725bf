using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using Syretro.Common.SingleInstance;
using Syretro.Common.WCFHelpers;

namespace Syretro.Common.ManagedProgram
{
    /// <summary>
    /// A program of which one instance runs per user session: the first launch runs the program and
    /// hosts ISingleInstanceService at GetSingleInstanceWcfUri(its process id); a later launch hands
    /// its arguments to that instance (OnExternalArgumentsArrived) and returns RunSecondInstance.
    /// </summary>
    public abstract class SingleInstanceProgramBase : ProgramBase
    {
        private Mutex _instanceMutex;
        private bool _ownsInstanceMutex;

        public SingleInstanceImplementation ImplementationUsed { get; set; }

        public abstract string ProgramId { get; set; }

        /// <summary>
        /// Names the semaphore that lets one launch at a time decide whether it is the first.
        /// </summary>
        public abstract string OtherProcessesExecutionLockingSemaphoreName { get; set; }

        /// <summary>
        /// A launch given this argument runs as a first instance even when another one runs.
        /// </summary>
        public virtual string ForceFirstInstanceCommandLineArgument
        {
            get { return null; }
        }

        public abstract int RunFirstInstance(List<string> argsList);

        public abstract void OnExternalArgumentsArrived(string[] args);

        public abstract int RunSecondInstance(List<string> argsList);

        public abstract WCFUriBase GetSingleInstanceWcfUri(int processId);

        /// <summary>
        /// The first instance's host, open while RunFirstInstance runs.
        /// </summary>
        protected ServiceHost SingleInstanceHost { get; private set; }

        protected override int RunProgram(List<string> argsList)
        {
            bool forceFirstInstance = ForceFirstInstanceCommandLineArgument != null
                && argsList.Contains(ForceFirstInstanceCommandLineArgument);

            using (var startLock = new Semaphore(1, 1, OtherProcessesExecutionLockingSemaphoreName))
            {
                startLock.WaitOne();
                bool firstInstance;
                try
                {
                    if (ImplementationUsed == SingleInstanceImplementation.Mutex)
                    {
                        _instanceMutex = new Mutex(true, ProgramId, out _ownsInstanceMutex);
                        firstInstance = _ownsInstanceMutex || forceFirstInstance;
                        if (!firstInstance && !SendArgumentsToFirstInstance(argsList))
                            Log("The running instance could not be reached; arguments dropped.");
                    }
                    else
                        firstInstance = forceFirstInstance || !SendArgumentsToFirstInstance(argsList);

                    // The host is open before the next launch may look for it.
                    if (firstInstance)
                        OpenSingleInstanceHost();
                }
                finally
                {
                    startLock.Release();
                }

                if (!firstInstance)
                    return RunSecondInstance(argsList);
            }
            return RunFirstInstance(argsList);
        }

        protected override void OnCleanup()
        {
            if (SingleInstanceHost != null)
            {
                try
                {
                    SingleInstanceHost.Close();
                }
                catch
                {
                    SingleInstanceHost.Abort();
                }
                SingleInstanceHost = null;
            }
            if (_instanceMutex != null)
            {
                if (_ownsInstanceMutex)
                    _instanceMutex.ReleaseMutex();
                _instanceMutex.Close();
                _instanceMutex = null;
            }
            base.OnCleanup();
        }

        private static NetNamedPipeBinding CreateBinding()
        {
            return new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
        }

        private void OpenSingleInstanceHost()
        {
            var parameters = new WCFHostParametersBase
            {
                HostBinding = CreateBinding(),
                AssociatedWCFUri = GetSingleInstanceWcfUri(Process.GetCurrentProcess().Id),
                ContractType = typeof(ISingleInstanceService),
                ServiceSingletonInstance = new SingleInstanceService(this)
            };
            var host = parameters.CreateHost();
            host.Open();
            SingleInstanceHost = host;
        }

        /// <summary>
        /// Asks each other process of this executable whether it is an instance of this program;
        /// the first that answers gets the arguments. Processes without the service (later launches,
        /// other users) fail to connect and are passed over.
        /// </summary>
        private bool SendArgumentsToFirstInstance(List<string> argsList)
        {
            var current = Process.GetCurrentProcess();
            foreach (var process in Process.GetProcessesByName(current.ProcessName))
            {
                if (process.Id == current.Id)
                    continue;

                var factory = new ChannelFactory<ISingleInstanceService>(CreateBinding(),
                    GetSingleInstanceWcfUri(process.Id).FullAddress);
                try
                {
                    var channel = factory.CreateChannel();
                    if (channel.GetID() == ProgramId)
                    {
                        channel.SendArguments(argsList.ToArray());
                        factory.Close();
                        return true;
                    }
                    factory.Close();
                }
                catch (Exception ex)
                {
                    factory.Abort();
                    Log(string.Format("Process {0} is no running instance: {1}", process.Id, ex.Message));
                }
            }
            return false;
        }
    }
}
