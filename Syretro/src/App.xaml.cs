using System.Windows;

namespace Syretro
{
    /// <summary>
    /// The WPF application that Program.RunFirstInstance runs. App.xaml is built as a Page, since
    /// Program.Main (the StartupObject) creates and runs it.
    /// </summary>
    public partial class App : Application
    {
        public static string Name
        {
            get { return "Syretro"; }
        }

        public static App CurrentApp
        {
            get { return (App)Current; }
        }

        /// <summary>
        /// The command line opens the consent window, the welcome screen or the main window.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            CommandLineArgsProcessor.ProcessArgs(e.Args);
        }
    }
}
