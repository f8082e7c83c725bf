/*
 * Code-behind for a user control whose constructor only loads its XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syretro.Controls.FilesViewer
{
    /// <summary>
    /// Interaction logic for FilesListStatic.xaml
    /// </summary>
    public partial class FilesListStatic : System.Windows.Controls.UserControl
    {
        public FilesListStatic()
        {
            InitializeComponent();
        }
    }
}
