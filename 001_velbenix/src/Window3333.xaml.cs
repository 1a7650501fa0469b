/*
 * Hosts two product pages in tabbed frames and keeps the device's active product in step with the
 * selected tab. Changing tabs records a product code and sends a matching select command through
 * the parent's serial window. Replies are then forwarded to whichever page matches the recorded
 * code.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace velbenix
{
    /// <summary>
    /// Window3333.xaml 的交互逻辑
    /// </summary>
    public partial class Window3333 : Page, InterfaceCommunication
    {
        MainWindow _parentWindow;
        /// <summary>
        /// Starts as 2152, so replies that arrive before any tab change go to the 2152 page.
        /// </summary>
        string _currentProduct = "2152";

        public Window3333(MainWindow parent)
        {
            InitializeComponent();
            _parentWindow = parent;
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabItem selectedItem = (TabItem)((TabControl)sender).SelectedItem;

            // A header that is not a string yields null and falls to the default case, which
            // selects 2152 like any unmatched header.
            string s = selectedItem.Header as string;

            switch (s)
            {
                case "16A双路泵浦驱动器(3162)":
                    _currentProduct = "3162";
                    _parentWindow.serialPortWindow.SendCmd("PRODuct:SELect:3162");
                    break;
                case "双路蝶形泵浦驱动器(2152)":
                    _currentProduct = "2152";
                    _parentWindow.serialPortWindow.SendCmd("PRODuct:SELect:2152");
                    break;
                default:
                    _currentProduct = "2152";
                    _parentWindow.serialPortWindow.SendCmd("PRODuct:SELect:2152");
                    break;
            }
        }

        /// <summary>
        /// Hands each reply on to the page of the selected tab.
        /// </summary>
        public void Communication(string cmd, string data, string currentProduct, List<byte> input)
        {
            // Routing uses the tab recorded here and ignores the currentProduct argument.
            if (_currentProduct == "3162")
                _parentWindow.serialPortWindow._window3162.Communication(cmd, data, "3162", input);
            else
                _parentWindow.serialPortWindow._window2152.Communication(cmd, data, "2152", input);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // 修改 父类中 content 指向 子类,方便 显示
            Page2152Frame.Content = _parentWindow.serialPortWindow._window2152;
            // Both pages belong to the serial window, so each frame shows an instance that also
            // receives forwarded replies.
            Page3162Frame.Content = _parentWindow.serialPortWindow._window3162;
        }
    }
}
