/*
 * Contract for a sink that takes one message at a time, tagged with a LogMessageLevel.
 */
namespace Syretro.Common.Logging
{
    public interface ILogger
    {
        void Log(string message, LogMessageLevel level);
    }
}
