/*
 * Tree of canned commands. Clicking an item either sends a fixed command at once through the
 * serial page or fills that page's send box for the user to edit. It then switches to the serial
 * page, so the reply or the prepared text is visible.
 */
using System.Windows;
using System.Windows.Controls;

namespace velbenix
{
    public partial class FastCommandWindow : Page
    {
        private MainWindow _parentWindow;
        public FastCommandWindow(MainWindow parent)
        {
            InitializeComponent();
            _parentWindow = parent;
        }

        private void TreeViewItemFactory_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _parentWindow.serialPortWindow.SendCmd("*RST");
            _parentWindow.NavigateToSerialPort();
        }

        private void TreeViewItemReset9999_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _parentWindow.serialPortWindow.SendCmd("RESET9999");
            _parentWindow.NavigateToSerialPort();
        }

        private void TreeViewItemSetTAG_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Nothing is sent here. A hint is shown, the box is cleared, and a template is put in
            // its place for the user to replace the TAG text and send.
            _parentWindow.serialPortWindow.SetTips("请替换\"\"中的TAG为您自定义的标签并发送指令!⬇\r\n");
            _parentWindow.serialPortWindow.textBoxSend.Clear();
            _parentWindow.serialPortWindow.textBoxSend.Text = "EXTern:TAG \"TAG\"";
            _parentWindow.NavigateToSerialPort();
        } 
    }
}
