using Syretro.Common.ManagedProgram;

namespace Syretro.Common.Logging
{
    /// <summary>
    /// Logs through the running program's logger; does nothing before a program exists.
    /// </summary>
    public static class Logger
    {
        public static void Log(string message)
        {
            var program = ProgramBase.Current;
            if (program != null)
                program.Log(message);
        }
    }
}
