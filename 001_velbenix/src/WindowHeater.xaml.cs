/*
 * Code-behind that only loads its XAML and keeps a reference to the main window that owns it.
 */
using System.Windows;

namespace velbenix
{
    /// <summary>
    /// WindowHeater.xaml 的交互逻辑
    /// </summary>
    public partial class WindowHeater : Window
    {
        MainWindow _parentWindow;

        public WindowHeater(MainWindow parent)
        {
            InitializeComponent();
            _parentWindow = parent;
        }
    }
}
