/*
 * Polls a device through the parent window's serial port, shows its status on this page and sends
 * setting commands built from the page's controls. A 100 ms dispatcher timer sends "Query:All?"
 * whenever the serial window and this page are idle, and remembers the request in _cmd.
 * Communication, the InterfaceCommunication entry point, splits the comma-separated reply and
 * updates the labels, text boxes and buttons, then clears _cmd and the serial window's busy flag
 * so the next tick can query again. Focusing a text box sets _isBusy and stops polling, so replies
 * do not rewrite a value while it is being edited. The startup, RF-enable and RF-mode buttons
 * choose their command from their current label, which Communication sets from the last reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace velbenix
{
    /// <summary>
    /// Window8010.xaml 的交互逻辑
    /// </summary>
    public partial class Window8010 : Page, InterfaceCommunication
    {
        /// <summary>
        /// The request still waiting for a reply; an empty string means none is pending, and the
        /// next tick may send a new query.
        /// </summary>
        private string _cmd = "";
        /// <summary>
        /// Set while a text box has focus; the tick does nothing while it is true.
        /// </summary>
        private bool _isBusy = false;
        /// <summary>
        /// Positions of the comma-separated fields in the "Query:All?" reply. Communication reads
        /// the fields by these names, so the order must match the device's field order.
        /// </summary>
        private enum dataIndex
        {
            head,	//0
            RunTime,	//1
            Product,	//2
            TAG,	//3
            inputSwitch,	//4
            freq,	//5
            DIV,	//6
            delay,	//7
            pulseWidth,	//8
            pulseIsLocked,	//9
            PA_enable,	//10
            startup,	//11
            maxDiff,	//12
            settings,   //13
            end,    //14
        }
        /// <summary>
        /// Drives polling on the UI thread; it starts stopped and runs only between StartTimerQuery
        /// and StopTimerQuery calls.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timerQuery = new System.Windows.Threading.DispatcherTimer();
        private MainWindow _parentWindow;
        public Window8010(MainWindow parent)
        {
            InitializeComponent();
            _parentWindow = parent;

            Init_Timer();
        }

        private void Send(string cmd)
        {
            _parentWindow.serialPortWindow.Send(cmd);
        }
        private void SendCmd(string cmd)
        {
            _parentWindow.serialPortWindow.SendCmd(cmd);
        }
        private void Init_Timer()
        {
            // One tick every 100 ms, which is also how long a query may stay unanswered before the
            // tick gives up on it.
            timerQuery.Interval = TimeSpan.FromMilliseconds(100);
            timerQuery.Tick += new EventHandler(timerQuery_Tick);
            // Queued through the dispatcher, so the timer stays stopped until Page_Loaded starts
            // it.
            StopTimerQuery();
        }
        public void StartTimerQuery()
        {
            // Both start and stop are queued to the page's dispatcher, so they can be called from
            // any thread; the IsEnabled check avoids starting a timer that is already running.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!timerQuery.IsEnabled)
                {
                    timerQuery.Start();
                }
            }));
        }
        public void StopTimerQuery()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                timerQuery.Stop();
            }));
        }
        private void timerQuery_Tick(object sender, EventArgs e)
        {
            try
            {
                // Any busy, debug or sending state in the serial window, or an edit in progress
                // here, skips the tick without touching _cmd.
                if (_parentWindow.serialPortWindow.IsBusy ||
                    _parentWindow.serialPortWindow.IsDebug ||
                    _parentWindow.serialPortWindow.IsSend ||
                    _isBusy)
                {
                    return;
                }
                // With nothing pending and the port open, a new query is sent and the device is
                // shown online.
                if (_cmd == "" && _parentWindow.serialPortWindow.GetIsOpen())
                {
                    _cmd = "Query:All?";
                    Send(_cmd);
                    _parentWindow.serialPortWindow.SetOnline(true);
                }
                else
                {
                    // Reached when the previous query got no completing reply within one tick, or
                    // when the port is closed: the request is dropped and the device is shown
                    // offline, so the next tick sends again.
                    _cmd = "";
                    _parentWindow.serialPortWindow.SetOnline(false);
                }
            }
            catch (Exception ex)
            {
                // After an error polling stays off until something calls StartTimerQuery again,
                // such as Page_Loaded or a text box losing focus.
                StopTimerQuery();
                System.Windows.MessageBox.Show("[8010 timerQuery_Tick] " + ex.Message);
            }
        }
        private void textBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Stops polling for the whole edit so a reply cannot overwrite the value being typed.
            _isBusy = true;
            StopTimerQuery();
            _parentWindow.serialPortWindow.textBoxInfo.AppendText("Setting...\r\n");
        }
        private void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Blocks the UI thread for one timer interval before polling resumes.
            Thread.Sleep(100);
            _isBusy = false;
            StartTimerQuery();
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            StartTimerQuery();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            StopTimerQuery();
        }

        /// <summary>
        /// Only complete status frames are applied: they must carry "QueryAll" and "END". Every
        /// reply releases the serial window's busy flag; all but an incomplete status frame also
        /// clear the pending request.
        /// </summary>
        public void Communication(string cmd, string data, string currentProduct, List<byte> input)
        {
            // Only a reply to the status query is parsed; any other reply just clears the pending
            // request and the busy flag at the end.
            if (_cmd == "Query:All?")
            {
                // An incomplete frame keeps _cmd set, so if the rest does not complete it in time
                // the next tick marks the device offline.
                if (!data.Contains("QueryAll") || !data.Contains("END"))
                {
                    _parentWindow.serialPortWindow.SetBusy(false);
                    return;
                }
                string[] dataLine = data.Split(',');
                // Length - 1 > index means the field exists and is not the last one, which holds
                // the end marker; e.g. the settings field at index 13 needs at least 15 fields.
                if (dataLine.Length - 1 > (int)dataIndex.RunTime)
                {
                    ulong d = 0;
                    ulong h = 0;
                    ulong m = 0;
                    ulong s = 0;
                    try
                    {
                        // The run time arrives in milliseconds; e.g. 90061000 ms gives 90061 s,
                        // which is 1 day with 3661 s left, so 1 h, 1 min and 1 s.
                        ulong sec = Convert.ToUInt64(dataLine[(int)dataIndex.RunTime]) / 1000;
                        d = sec / 86400;
                        sec = sec % 86400;
                        h = sec / 3600;
                        m = (sec % 3600) / 60;
                        s = (sec % 3600) % 60;
                    }
                    catch
                    {
                    }
                    // Formats as "1d 01:01:01" for the example above; an unparsable field leaves
                    // all parts zero and shows "0d 00:00:00".
                    _parentWindow.serialPortWindow.SetRunTime(d.ToString() + "d " + h.ToString("D2") + ":" + m.ToString("D2") + ":" + s.ToString("D2"));
                }
                if (dataLine.Length - 1 > (int)dataIndex.TAG)
                {
                    // The header is rebuilt on every reply so an earlier tag does not remain once
                    // the device reports an empty one.
                    groupBox8010.Header = "声光调制器AOM(8010)";
                    if (dataLine[(int)dataIndex.TAG] != "")
                    {
                        groupBox8010.Header = groupBox8010.Header + " --->[";
                        groupBox8010.Header = groupBox8010.Header + dataLine[(int)dataIndex.TAG];
                        groupBox8010.Header = groupBox8010.Header + "]<---";
                    }
                }
                // A "0" shows the offline icon; any other value, not only "1", shows the online
                // icon.
                if (dataLine.Length - 1 > (int)dataIndex.pulseIsLocked)
                {
                    if (dataLine[(int)dataIndex.pulseIsLocked] == "0")
                    {
                        SetOK(false);
                    }
                    else
                    {
                        SetOK(true);
                    }
                }
                if (dataLine.Length - 1 > (int)dataIndex.startup)
                {
                    // The label text set here is what buttonStartup_Click compares against, so the
                    // two must use the same strings.
                    if (dataLine[(int)dataIndex.startup] == "1")// 1表示使能自启动
                    {
                        buttonStartup.Content = "关闭自启动";
                        buttonStartup.Background = new SolidColorBrush(Colors.YellowGreen);
                    }
                    else
                    {
                        buttonStartup.Content = "打开自启动";
                        buttonStartup.Background = new SolidColorBrush(Colors.White);
                    }
                }
                if (dataLine.Length - 1 > (int)dataIndex.PA_enable)
                {
                    // As with startup, buttonRFEnable_Click decides between sending 1 and 0 from
                    // the label set here.
                    if (dataLine[(int)dataIndex.PA_enable] == "1")// 1表示打开RF
                    {
                        buttonRFEnable.Content = "RF禁用";
                        buttonRFEnable.Background = new SolidColorBrush(Colors.YellowGreen);
                    }
                    else
                    {
                        buttonRFEnable.Content = "RF使能";
                        buttonRFEnable.Background = new SolidColorBrush(Colors.White);
                    }
                }
                if (dataLine.Length - 1 > (int)dataIndex.inputSwitch)
                {
                    int selectedIndex = 0;
                    try
                    {
                        // Unparsable text leaves 0 and selects the first input.
                        selectedIndex = Convert.ToInt32(dataLine[(int)dataIndex.inputSwitch]);
                    }
                    catch
                    {
                    }
                    switch (selectedIndex)
                    {
                        case 0:
                            comboboxInputSwitch.SelectedIndex = 0;
                            break;
                        case 1:
                            comboboxInputSwitch.SelectedIndex = 1;
                            break;
                        case 2:
                            comboboxInputSwitch.SelectedIndex = 2;
                            break;
                        case 3:
                            comboboxInputSwitch.SelectedIndex = 3;
                            break;
                        // Values outside 0..3 keep the current selection.
                        default:
                            break;
                    }
                }
                if (dataLine.Length - 1 > (int)dataIndex.freq)
                {
                    // Values are shown with unit suffixes; the send buttons strip "ns" and "MHz"
                    // again before building their commands.
                    labelFrequency.Content = dataLine[(int)dataIndex.freq] + "MHz";
                }
                if (dataLine.Length - 1 > (int)dataIndex.DIV)
                {
                    textBoxDIV.Text = dataLine[(int)dataIndex.DIV];
                }
                if (dataLine.Length - 1 > (int)dataIndex.delay)
                {
                    textBoxDelay.Text = dataLine[(int)dataIndex.delay] + "ns";
                }
                if (dataLine.Length - 1 > (int)dataIndex.pulseWidth)
                {
                    textBoxPulseWidth.Text = dataLine[(int)dataIndex.pulseWidth] + "ns";
                }
                if (dataLine.Length - 1 > (int)dataIndex.maxDiff)
                {
                    textBoxMaxDiff.Text = dataLine[(int)dataIndex.maxDiff] + "MHz";
                }
                if (dataLine.Length - 1 > (int)dataIndex.settings)
                {
                    // Codes 1, 2 and 4 each map to one label; any other code leaves the button
                    // unchanged.
                    switch (dataLine[(int)dataIndex.settings])
                    {
                        case "1":
                            buttonRFMode.Content = "RF正常";
                            break;
                        case "2":
                            buttonRFMode.Content = "RF常闭";
                            break;
                        case "4":
                            buttonRFMode.Content = "RF常开";
                            break;
                        default:
                            break;
                    }
                }
            }
            // Clears the pending request so the next tick may send the next query.
            _cmd = "";
            _parentWindow.serialPortWindow.SetBusy(false);
        }

        /// <summary>
        /// Swaps the image inside labelOK, which must hold a StackPanel whose first child is an
        /// Image, or the casts throw.
        /// </summary>
        public void SetOK(bool online)
        {
            string resource;
            if (online)
            {
                resource = "pack://application:,,,/Assets/icons/online.png";
            }
            else
            {
                resource = "pack://application:,,,/Assets/icons/offline.png";
            }
            ((Image)((StackPanel)labelOK.Content).Children[0]).Source = new BitmapImage(new Uri(resource));
        }

        private void buttonInputSwitch_Click(object sender, RoutedEventArgs e)
        {
            // Sends only while _isBusy is set, as after a text box gained focus; it then restarts
            // polling and clears the flag itself.
            if (_isBusy)
            {
                SendCmd("INput:SWitch " + comboboxInputSwitch.SelectedIndex.ToString());
                StartTimerQuery();
                _isBusy = false;
            }
        }
        private void buttonDIV_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("PULse:DIV " + textBoxDIV.Text);
        }
        private void buttonDelay_Click(object sender, RoutedEventArgs e)
        {
            // The text box shows the value with "ns", which is removed so only the number is sent.
            SendCmd("PULse:DELay " + textBoxDelay.Text.Replace("ns", ""));
        }
        private void buttonPulseWidth_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("PULse:WIDth " + textBoxPulseWidth.Text.Replace("ns", ""));
        }
        private void buttonRestart_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("SYStem:RESTart");
        }
        private void buttonStartup_Click(object sender, RoutedEventArgs e)
        {
            // Sends 1 when the label offers to enable startup and 0 for any other label, including
            // one not yet set by a reply.
            if (buttonStartup.Content.ToString() == "打开自启动")
            {
                SendCmd("STARTup:ENABle 1");
            }
            else
            {
                SendCmd("STARTup:ENABle 0");
            }
        }
        private void buttonRFEnable_Click(object sender, RoutedEventArgs e)
        {
            if (buttonRFEnable.Content.ToString() == "RF使能")
            {
                SendCmd("PA:ENABle 1");
            }
            else
            {
                SendCmd("PA:ENABle 0");
            }
        }
        private void buttonMaxDiff_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("PULse:MAX:DIFF " + textBoxMaxDiff.Text.Replace("MHz", ""));
        }
        private void buttonRFMode_Click(object sender, RoutedEventArgs e)
        {
            // Each click asks for the next mode in the cycle 1 to 2 to 4 to 1, by the labels
            // Communication assigns to those codes; the button keeps its label until the next
            // reply updates it.
            switch (buttonRFMode.Content as string)
            {
                case "RF正常":
                    SendCmd("PULse:SETtings 2");
                    break;
                case "RF常闭":
                    SendCmd("PULse:SETtings 4");
                    break;
                case "RF常开":
                    SendCmd("PULse:SETtings 1");
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Steps the divider down by one and sends it at once, never below 1; e.g. "5" becomes 4,
        /// "2" becomes 1 and unparsable text, read as 0, also becomes 1.
        /// </summary>
        private void buttonDIVSub_Click(object sender, RoutedEventArgs e)
        {
            int result = 0;
            try
            {
                int div = 0;
                int.TryParse(textBoxDIV.Text, out div);
                if (div - 1 <= 1)
                {
                    result = 1;
                }
                else
                {
                    result = div - 1;
                }
                textBoxDIV.Text = result.ToString();
                SendCmd("PULse:DIV " + result.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void buttonDIVAdd_Click(object sender, RoutedEventArgs e)
        {
            int result = 0;
            try
            {
                int div = 0;
                int.TryParse(textBoxDIV.Text, out div);
                // Steps up by one, capped at 65535; e.g. "65534" and "65535" both give 65535, and
                // unparsable text, read as 0, gives 1.
                if (div + 1 >= 65535)
                {
                    result = 65535;
                }
                else
                {
                    result = div + 1;
                }
                textBoxDIV.Text = result.ToString();
                SendCmd("PULse:DIV " + result.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Same stepping as the divider but with a floor of 0; "ns" is stripped before parsing and
        /// written back after, e.g. "1ns" becomes "0ns" and sends 0.
        /// </summary>
        private void buttonDelaySub_Click(object sender, RoutedEventArgs e)
        {
            int result = 0;
            try
            {
                int delay = 0;
                int.TryParse(textBoxDelay.Text.Replace("ns", ""), out delay);
                if (delay - 1 <= 0)
                {
                    result = 0;
                }
                else
                {
                    result = delay - 1;
                }
                textBoxDelay.Text = result.ToString() + "ns";
                SendCmd("PULse:DELay " + result.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Caps the delay at 65535 and keeps the "ns" suffix in the box while sending the bare
        /// number.
        /// </summary>
        private void buttonDelayAdd_Click(object sender, RoutedEventArgs e)
        {
            int result = 0;
            try
            {
                int delay = 0;
                int.TryParse(textBoxDelay.Text.Replace("ns", ""), out delay);
                if (delay + 1 >= 65535)
                {
                    result = 65535;
                }
                else
                {
                    result = delay + 1;
                }
                textBoxDelay.Text = result.ToString() + "ns";
                SendCmd("PULse:DELay " + result.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Pulse width steps down with a floor of 0, e.g. "10ns" becomes "9ns" and sends 9.
        /// </summary>
        private void buttonPulseWidthSub_Click(object sender, RoutedEventArgs e)
        {
            int result = 0;
            try
            {
                int pulseWidth = 0;
                int.TryParse(textBoxPulseWidth.Text.Replace("ns", ""), out pulseWidth);
                if (pulseWidth - 1 <= 0)
                {
                    result = 0;
                }
                else
                {
                    result = pulseWidth - 1;
                }
                textBoxPulseWidth.Text = result.ToString() + "ns";
                SendCmd("PULse:WIDth " + result.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Pulse width steps up with a cap of 65535; unparsable text counts as 0, so the first
        /// click sends 1.
        /// </summary>
        private void buttonPulseWidthAdd_Click(object sender, RoutedEventArgs e)
        {
            int result = 0;
            try
            {
                int pulseWidth = 0;
                int.TryParse(textBoxPulseWidth.Text.Replace("ns", ""), out pulseWidth);
                if (pulseWidth + 1 >= 65535)
                {
                    result = 65535;
                }
                else
                {
                    result = pulseWidth + 1;
                }
                textBoxPulseWidth.Text = result.ToString() + "ns";
                SendCmd("PULse:WIDth " + result.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
