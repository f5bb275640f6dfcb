/*
 * The constructor of this main window only loads its XAML-defined content.
 */
using System.Windows;

namespace ElviLor.Enc.Presentation.Example;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
