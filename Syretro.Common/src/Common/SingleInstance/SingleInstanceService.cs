using System.ServiceModel;
using Syretro.Common.ManagedProgram;

namespace Syretro.Common.SingleInstance
{
    /// <summary>
    /// Hosted by the first instance: later launches check its ID and pass their arguments on.
    /// Calls arrive on WCF threads.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class SingleInstanceService : ISingleInstanceService
    {
        private readonly SingleInstanceProgramBase _program;

        public SingleInstanceService(SingleInstanceProgramBase program)
        {
            _program = program;
        }

        public string GetID()
        {
            return _program.ProgramId;
        }

        public void SendArguments(string[] args)
        {
            _program.OnExternalArgumentsArrived(args);
        }
    }
}
