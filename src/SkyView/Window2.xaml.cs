using System.Windows;
using System.Windows.Controls;

namespace RenneRia.SkyView;

/// <summary>
/// Interaction logic for Window2.xaml
/// </summary>
public partial class Window2 : Window
{
    /// <summary>
    /// Loads the window layout from its XAML.
    /// </summary>
    public Window2()
    {
        InitializeComponent();
    }
}
