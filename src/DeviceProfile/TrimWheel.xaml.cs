/*
 * Code-behind for a window that loads its XAML and closes itself when its close button is clicked.
 */
using System.Windows;

namespace RenneRia.DeviceProfile
{
    /// <summary>
    /// Interaction logic for TrimWheel.xaml
    /// </summary>
    public partial class TrimWheel : Window
    {
        public TrimWheel()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
