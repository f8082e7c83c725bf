using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Syretro.Controls.Buttons
{
    /// <summary>
    /// Shows the password of the text boxes beside it (same panel, same grid row) while it is
    /// checked; unchecked, they show dots.
    /// </summary>
    public partial class RevealButton : ToggleButton
    {
        public RevealButton()
        {
            InitializeComponent();
            Loaded += delegate { UpdateBoxes(); };
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            UpdateBoxes();
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            UpdateBoxes();
        }

        private void UpdateBoxes()
        {
            var panel = Parent as Panel;
            if (panel == null)
                return;

            foreach (var box in panel.Children.OfType<WatermarkTextBox>().Where(b => Grid.GetRow(b) == Grid.GetRow(this)))
                box.Masked = IsChecked != true;
        }
    }
}
