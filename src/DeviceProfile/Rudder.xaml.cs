/*
 * Code-behind for a window that loads its XAML and closes itself when its close button is clicked,
 * with one further button handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace RenneRia.DeviceProfile
{
    /// <summary>
    /// Interaction logic for Rudder.xaml
    /// </summary>
    public partial class Rudder : Window
    {
        public Rudder()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
