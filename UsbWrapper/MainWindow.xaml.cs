/*
 * Defines the main window, whose constructor only builds the layout declared in its XAML markup.
 */
using System.IO.MemoryMappedFiles;
using System.IO.Pipes;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace UsbWrapper
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // Creates the XAML-declared controls; nothing in this class touches them.
            InitializeComponent();
        }
    }
}
