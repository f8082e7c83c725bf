namespace Syretro
{
    /// <summary>
    /// Type of MainWindow.CurrentStep, which nothing reads or sets yet; no step is named.
    /// </summary>
    public enum WindowSteps
    {
    }
}
