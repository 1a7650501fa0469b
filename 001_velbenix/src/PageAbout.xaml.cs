using System.Windows;

namespace velbenix
{
    public partial class PageAbout : Window
    {
        public PageAbout(System.Version version)
        {
            InitializeComponent();
            // Shows the version as V followed by its dotted form, for example V1.2.3.4.
            LabelVersion.Content = "V" + version.ToString();
        }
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

        /// <summary>
        /// Opens the site through the shell rather than letting the hyperlink navigate itself.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            string url = "https://www.laser-driver.example";
            OpenUrl(url);
        }
    }
}
