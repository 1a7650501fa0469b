using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace velbenix
{
    public partial class extendCommandWindow : Page
    {
        private MainWindow _parentWindow;
        public extendCommandWindow(MainWindow parent)
        {
            InitializeComponent();
            _parentWindow = parent;
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            // One handler serves all five buttons and picks the slot by the control's Name. A name
            // that matches no case sends nothing.
            string name = (sender as Button).Name;
            switch (name)
            {
                case "button1":
                    _parentWindow.serialPortWindow.SendCmd(textBox1.Text);
                    break;
                case "button2":
                    _parentWindow.serialPortWindow.SendCmd(textBox2.Text);
                    break;
                case "button3":
                    _parentWindow.serialPortWindow.SendCmd(textBox3.Text);
                    break;
                case "button4":
                    _parentWindow.serialPortWindow.SendCmd(textBox4.Text);
                    break;
                case "button5":
                    _parentWindow.serialPortWindow.SendCmd(textBox5.Text);
                    break;
            }
        }

        private void buttonHelp_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show("txt指令文档格式为按顺序依次排布:\r\n指令描述\r\n指令", "帮助", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void buttonImport_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog();
            fileDialog.Filter = "指令文件 (*.txt)|*.txt";
            // ShowDialog returns a nullable bool, so only an explicit OK goes on. Cancelling
            // leaves the slots untouched.
            if (fileDialog.ShowDialog() == true)
            {
                string filePath = fileDialog.FileName;
                // The path is shown before the read, so it stays displayed even if reading fails.
                textBlockPath.Text = filePath;
                List<string> fileLines;
                try
                {
                    // Each field is set only if its line exists. A three-line file sets slot 1's
                    // label and command and slot 2's label, and leaves the rest as they were.
                    // Lines past the tenth are ignored.
                    fileLines = new List<string>(File.ReadAllLines(filePath));
                    if (fileLines.Count > 0)
                        textBlock1.Content = fileLines[0];
                    if (fileLines.Count > 1)
                        textBox1.Text = fileLines[1];
                    if (fileLines.Count > 2)
                        textBlock2.Content = fileLines[2];
                    if (fileLines.Count > 3)
                        textBox2.Text = fileLines[3];
                    if (fileLines.Count > 4)
                        textBlock3.Content = fileLines[4];
                    if (fileLines.Count > 5)
                        textBox3.Text = fileLines[5];
                    if (fileLines.Count > 6)
                        textBlock4.Content = fileLines[6];
                    if (fileLines.Count > 7)
                        textBox4.Text = fileLines[7];
                    if (fileLines.Count > 8)
                        textBlock5.Content = fileLines[8];
                    if (fileLines.Count > 9)
                        textBox5.Text = fileLines[9];
                }
                catch (IOException ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
