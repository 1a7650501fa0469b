/*
 * Code-behind that only loads its XAML and keeps a reference to the main window that owns it.
 */
using System.Windows;

namespace velbenix
{
    /// <summary>
    /// WindowPT100.xaml 的交互逻辑
    /// </summary>
    public partial class WindowPT100 : Window
    {
        MainWindow _parentWindow;

        public WindowPT100(MainWindow parent)
        {
            InitializeComponent();
            _parentWindow = parent;
        }
    }
}
