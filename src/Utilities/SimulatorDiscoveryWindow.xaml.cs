/*
 * Code-behind for a WPF window that only loads its XAML-defined content.
 */
using System.Windows;
using RenneRia.DeviceSettings;
using static RenneRia.DeviceSettings.DeviceData;

namespace RenneRia.Utilities
{
    using System.Windows;

    public partial class SimulatorDiscoveryWindow : Window
    {
        public SimulatorDiscoveryWindow()
        {
            InitializeComponent();
        }
    }
}
