/*
 * Code-behind for a window that loads its XAML and closes itself when its close button is clicked.
 */
using System.Windows;

namespace RenneRia.DeviceProfile
{
    /// <summary>
    /// Interaction logic for FlapsPanel.xaml
    /// </summary>
    public partial class FlapsPanel : Window
    {
        public FlapsPanel()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
