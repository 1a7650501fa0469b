/*
 * Opens the heater and PT100 tool windows as non-modal windows owned by the main window, then
 * switches the main window to the serial page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace velbenix
{
    public partial class extendFunctionWindow : Page
    {
        private MainWindow _parentWindow;
        private WindowHeater _windowHeater;
        private WindowPT100 _windowPT100;

        public extendFunctionWindow(MainWindow parent)
        {
            InitializeComponent(); 
            _parentWindow = parent;
        }

        private void buttonHeater_Click(object sender, RoutedEventArgs e)
        {
            // An existing window is reused while it is still loaded. After it is closed, IsLoaded
            // is false and a new one is built, because a closed WPF Window cannot be shown again.
            if (_windowHeater == null || !_windowHeater.IsLoaded)
            {
                _windowHeater = new WindowHeater(_parentWindow)
                {
                    Owner = _parentWindow
                };
            }
            _windowHeater.Show();
            _parentWindow.NavigateToSerialPort();
        }

        private void buttonPT100_Click(object sender, RoutedEventArgs e)
        {
            if (_windowPT100 == null || !_windowPT100.IsLoaded)
            {
                _windowPT100 = new WindowPT100(_parentWindow)
                {
                    Owner = _parentWindow
                };
            }
            _windowPT100.Show();
            _parentWindow.NavigateToSerialPort();
        }
    }
}
