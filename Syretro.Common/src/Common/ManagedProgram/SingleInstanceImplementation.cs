namespace Syretro.Common.ManagedProgram
{
    /// <summary>
    /// How a launch finds out whether the program already runs. Either way a later launch hands its
    /// arguments to the running instance through ISingleInstanceService.
    /// </summary>
    public enum SingleInstanceImplementation
    {
        /// <summary>
        /// The first instance holds a named mutex (ProgramId) while it runs.
        /// </summary>
        Mutex,

        /// <summary>
        /// No mutex: the launch is a later one when a running instance answers on its service.
        /// </summary>
        SingleInstanceServiceWCF
    }
}
