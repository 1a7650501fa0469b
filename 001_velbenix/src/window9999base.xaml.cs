/*
 * Hosts a product page in its frame for one channel. On closing, it empties the frame so the
 * shared page can be hosted again and sends "SelectCOM:8".
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace velbenix
{
    /// <summary>
    /// window9999base.xaml 的交互逻辑
    /// </summary>
    public partial class Window9999Base : Window
    {
        MainWindow _parentWindow;
        public Window9999Base(MainWindow parent)
        {
            InitializeComponent();
            _parentWindow = parent;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            frame.Navigate(null);
            _parentWindow.serialPortWindow.SendCmd("SelectCOM:8");
        }
    }
}
