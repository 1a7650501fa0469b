/*
 * Support page that opens web documents through the shell, starts the software update check, shows
 * the version dialog and gates the firmware update on text typed into the serial page. Every
 * action reaches the rest of the program through the MainWindow given to the constructor, whose
 * serialPortWindow, Version and navigation methods it calls.
 */
using System.Windows;
using System.Windows.Controls;

namespace velbenix
{
    public partial class AboutWindow : Page
    {
        /// <summary>
        /// Owning main window. The firmware, update and about handlers read the serial page and the
        /// version through it, so it must be set before a button is clicked.
        /// </summary>
        private MainWindow _parentWindow;
        public AboutWindow(MainWindow parent)
        {
            InitializeComponent();
            _parentWindow = parent;
        }

        /// <summary>
        /// Hands the address to Process.Start so the system's default handler opens it. Any
        /// exception is shown in a message box instead of being thrown out of the click handler.
        /// </summary>
        private void OpenUrl(string url)
        {
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void buttonSoftwareUpdate_Click(object sender, RoutedEventArgs e)
        {
            Updater.CheckForUpdates(_parentWindow, this, true);
        }

        private void buttonFirmwareUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Firmware update goes ahead only when the serial page's send box holds exactly the
            // expected text. In both branches the user is then moved to the serial page, so the
            // result is seen there.
            if (_parentWindow.serialPortWindow.textBoxSend.Text != "4321")
            {
                MessageBox.Show("请输入正确的密码！");
                _parentWindow.NavigateToSerialPort();
                return;
            }
            _parentWindow.serialPortWindow.OpenFormDFU();
            _parentWindow.NavigateToSerialPort();
        }

        private void buttonHomePage_Click(object sender, RoutedEventArgs e)
        {
            string url = "https://www.laser-driver.example";
            OpenUrl(url);
        }

        private void buttonUserManual_Click(object sender, RoutedEventArgs e)
        {
            string url = "https://www.laser-driver.example/download/Laser_Diode_Driver_Controller/userManual/用户手册.pdf";
            OpenUrl(url);
        }

        private void buttonSelectionManual_Click(object sender, RoutedEventArgs e)
        {
            string url = "https://www.laser-driver.example/download/Laser_Diode_Driver_Controller/selectionManual/选型手册.pdf";
            OpenUrl(url);
        }

        private void buttonAbout_Click(object sender, RoutedEventArgs e)
        {
            // The version dialog is modal and takes its version from the main window.
            PageAbout pageAbout = new PageAbout(_parentWindow.Version);
            pageAbout.ShowDialog();
        }

        private void buttonStartupProcess_Click(object sender, RoutedEventArgs e)
        {
            string url = "https://www.laser-driver.example/download/Laser_Diode_Driver_Controller/userManual/Startup/自启动流程.pdf";
            OpenUrl(url);
        }

        private void buttonWiringGuide_Click(object sender, RoutedEventArgs e)
        {
            string url = "https://www.laser-driver.example/download/Laser_Diode_Driver_Controller/userManual/WiringGuide/接线指南.pdf";
            OpenUrl(url);
        }
    }
}
