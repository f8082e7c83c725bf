using System.Windows;

namespace AllaRo.UI.Common.Controls.Buttons {
    /// <summary>
    /// Interaction logic for HyperlinkButton.xaml
    /// </summary>
    public partial class HyperlinkButton
    {
        public HyperlinkButton()
        {
            // Everything about this button is defined in its XAML, which this call loads.
            InitializeComponent();
        }
    }
}
