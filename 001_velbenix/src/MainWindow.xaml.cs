/*
 * Builds the main window and creates each tool page once, passing the window itself to every page.
 * It then shows a blank product page and the serial-port tool. The buttons only choose which of
 * these reused page instances fills the tool frame, so a page keeps its state between visits.
 */
using System;
using System.Reflection;
using System.Windows;

namespace velbenix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Public, unlike the other page fields, so code outside this class can reach the serial
        /// page.
        /// </summary>
        public SerialPortWindow serialPortWindow;
        private FastCommandWindow _fastCommandWindow;
        private extendCommandWindow _extendCommandWindow;
        private extendFunctionWindow _extendFunctionWindow;
        private AboutWindow _aboutWindow;

        public Version Version
        {
            // Read from the running assembly's metadata on every get rather than being cached.
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

        public MainWindow()
        {
            InitializeComponent();

            // The pages must exist before the navigation calls below, because NavigateToSerialPort
            // reads serialPortWindow.
            serialPortWindow = new SerialPortWindow(this);
            _fastCommandWindow = new FastCommandWindow(this);
            _extendCommandWindow = new extendCommandWindow(this);
            _extendFunctionWindow = new extendFunctionWindow(this);
            _aboutWindow = new AboutWindow(this);

            Frame_Default();
            NavigateToSerialPort();
        }

        /// <summary>
        /// 产品页面区域显示空白页
        /// </summary>
        public void Frame_Default()
        {
            // A new blank page is created on each call instead of one being reused.
            frameMain.Navigate(new PageEmpty());
        }

        public void NavigateToSerialPort()
        {
            frameTool.Navigate(serialPortWindow);
        }

        private void buttonSerialPort_Click(object sender, RoutedEventArgs e)
        {
            NavigateToSerialPort();
        }

        private void buttonFastCommand_Click(object sender, RoutedEventArgs e)
        {
            frameTool.Navigate(_fastCommandWindow);
        }

        private void buttonExtendCommand_Click(object sender, RoutedEventArgs e)
        {
            frameTool.Navigate(_extendCommandWindow);
        }

        private void buttonExtendFunction_Click(object sender, RoutedEventArgs e)
        {
            frameTool.Navigate(_extendFunctionWindow);
        }

        private void buttonAbout_Click(object sender, RoutedEventArgs e)
        {
            frameTool.Navigate(_aboutWindow);
        }
    }
}
