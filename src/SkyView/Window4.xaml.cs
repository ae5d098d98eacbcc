using System.Windows;
using System.Windows.Controls;

namespace RenneRia.SkyView;

/// <summary>
/// Interaction logic for Window4.xaml
/// </summary>
public partial class Window4 : Window
{
    /// <summary>
    /// Loads the window layout from its XAML.
    /// </summary>
    public Window4()
    {
        InitializeComponent();
    }
}
