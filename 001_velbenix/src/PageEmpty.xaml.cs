/*
 * Blank page with no logic beyond loading its XAML.
 */
using System.Windows.Controls;

namespace velbenix
{
    /// <summary>
    /// PageEmpty.xaml 的交互逻辑
    /// </summary>
    public partial class PageEmpty : Page
    {
        public PageEmpty()
        {
            InitializeComponent();
        }
    }
}
