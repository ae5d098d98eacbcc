using System.Windows;
using System.Windows.Controls;

namespace RenneRia.SkyView;

/// <summary>
/// Interaction logic for Window3.xaml
/// </summary>
public partial class Window3 : Window
{
    /// <summary>
    /// Loads the window layout from its XAML.
    /// </summary>
    public Window3()
    {
        InitializeComponent();
    }
}
