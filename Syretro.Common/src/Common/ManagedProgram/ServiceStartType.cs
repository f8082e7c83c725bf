using System.ServiceProcess;

namespace Syretro.Common.ManagedProgram
{
    /// <summary>
    /// How Windows starts the installed service.
    /// </summary>
    public enum ServiceStartType
    {
        Automatic = (int)ServiceStartMode.Automatic,
        Manual = (int)ServiceStartMode.Manual,
        Disabled = (int)ServiceStartMode.Disabled
    }
}
