/*
 * Code-behind for a window that loads its XAML and closes itself when its close button is clicked,
 * with handlers wired to export, import and delete buttons.
 */
using System.Windows;

namespace RenneRia.DeviceProfile
{
    /// <summary>
    /// Interaction logic for Yoke.xaml
    /// </summary>
    public partial class Yoke : Window
    {
        public Yoke()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Export_Button(object sender, RoutedEventArgs e)
        {

        }

        private void Import_Button(object sender, RoutedEventArgs e)
        {

        }

        private void Delete_Button(object sender, RoutedEventArgs e)
        {

        }
    }
}
