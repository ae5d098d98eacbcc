/*
 * Code-behind for a window that loads its XAML and closes itself when its close button is clicked.
 */
using System.Windows;

namespace RenneRia.DeviceProfile
{
    /// <summary>
    /// Interaction logic for ThrottleSetting.xaml
    /// </summary>
    public partial class ThrottleSetting : Window
    {
        public ThrottleSetting()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
