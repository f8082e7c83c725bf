using System.Reflection;
using System.Windows.Forms;

namespace Syretro
{
    /// <summary>
    /// The WinForms browser of the welcome screen, with the page zoom the control itself lacks.
    /// </summary>
    public class MyBrowser : WebBrowser
    {
        private const int OLECMDID_OPTICAL_ZOOM = 63;
        private const int OLECMDEXECOPT_DONTPROMPTUSER = 2;

        /// <summary>
        /// Zooms the page to the given percentage through the browser's ExecWB command.
        /// </summary>
        public void Zoom(int percent)
        {
            object browser = ActiveXInstance;
            try
            {
                browser.GetType().InvokeMember("ExecWB", BindingFlags.InvokeMethod, null, browser,
                    new object[] { OLECMDID_OPTICAL_ZOOM, OLECMDEXECOPT_DONTPROMPTUSER, percent, null });
            }
            catch (TargetInvocationException)
            {
                // The browser refuses the command while no document is ready; the page keeps its zoom.
            }
        }
    }
}
