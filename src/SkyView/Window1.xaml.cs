using System.Windows;
using System.Windows.Controls;

namespace RenneRia.SkyView;

/// <summary>
/// Interaction logic for Window1.xaml
/// </summary>
public partial class Window1 : Window
{
    /// <summary>
    /// Loads the window layout from its XAML.
    /// </summary>
    public Window1()
    {
        InitializeComponent();
    }
}
