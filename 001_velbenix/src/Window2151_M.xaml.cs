/*
 * A WPF page that shows and sets a single-channel driver board by polling it over the serial link
 * owned by the parent window's serialPortWindow. A 100 ms DispatcherTimer sends "Query:All?" when
 * no query is pending and the port is open. Replies come back through Communication, which splits
 * the comma-separated frame by the fixed positions in dataIndex and fills labels, text boxes and
 * button states from it. It then clears _cmd and releases the port's busy flag so the next tick
 * can query again. The button handlers build set commands from the box texts. While a text box has
 * focus, _isBusy pauses polling so frames do not overwrite the user's edits.
 */
using System.Threading;
using System.Windows.Media;
using System.Windows.Threading;

namespace velbenix
{
    /// <summary>
    /// Page2151.xaml 的交互逻辑
    /// </summary>
    public partial class Window2151_M : System.Windows.Controls.Page, InterfaceCommunication
    {
        /// <summary>
        /// Field positions in the split Query:All reply, with head at 0. Each field is read only
        /// when its index is below Length - 1, so the last split element is never read as data. For
        /// example, a 26-element frame allows indexes up to 24 (Out_LD1_current); a 10-element
        /// frame allows only up to 8, and later fields are left unchanged.
        /// </summary>
        private enum dataIndex
        {
            head = 0,
            LD1_current = 1,
            LD1_temperature = 2,
            LD1_currentLimit = 3,
            LD1_currentSet = 4,
            LD1_state = 5,
            Startup_enable = 6,
            Startup_LD1H = 7,
            Startup_LD1L = 8,
            Startup_LD1T = 9,
            PDE = 10,
            PD1 = 11,
            NTC_target = 12,
            NTC_R0 = 13,
            NTC_t0 = 14,
            NTC_beta = 15,
            RunTime = 16,
            Product = 17,
            LD_Gain = 18,
            LD_OCP = 19,
            TEC1_state = 20,
            TAG = 21,
            PCB_Temperature = 22,
            PCB_TemperatureAlarm = 23,
            Out_LD1_current = 24,
            end = 25,
        }

        /// <summary>
        /// Set to "Query:All?" when the timer sends a query and back to "" once a reply has been
        /// handled; "" means no query is outstanding. SendCmd leaves it as it is.
        /// </summary>
        string _cmd = "";//发送指令

        /// <summary>
        /// A DispatcherTimer, so Tick runs on the UI thread and can touch the controls directly.
        /// </summary>
        private DispatcherTimer timerQuery = new DispatcherTimer(); //计时器
        /// <summary>
        /// While true, ticks return without polling; it is set while a text box has focus and while
        /// the temperature alarm box is open.
        /// </summary>
        private bool _isBusy;
        private MainWindow _parentWindow = null;
        /// <summary>
        /// Mirrors the startup-enable field of the last parsed frame and gates the startup text
        /// boxes and buttons.
        /// </summary>
        private bool _startup = false;
        /// <summary>
        /// Counts frames whose PCB alarm flag is 1. It is not reset by a frame with the flag at 0,
        /// so the 21 frames that trigger the message need not be consecutive.
        /// </summary>
        private int temperatureAlarmCnt = 0;

        /// <summary>
        /// 初始化界面
        /// </summary>
        /// <param name="parent"></param>
        public Window2151_M(MainWindow parent)
        {
            InitializeComponent();
            _parentWindow = parent;
            // The timer is created stopped; Page_Loaded starts it.
            Init_Timer();
        }

        /// <summary>
        /// 接收数据
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="data"></param>
        /// <param name="currentProduct"></param>
        public void Communication(string cmd, string data, string currentProduct, System.Collections.Generic.List<byte> input)
        {
            // The header is reassigned on every call, so the TAG suffix appended at the end of
            // parsing appears once instead of piling up.
            if ("2151M" == currentProduct)
            {
                comboBoxGain.IsEnabled = true;
                buttonGain.IsEnabled = true;
                buttonOpenTEC.IsEnabled = true;

                groupBox2151_M.Header = "单路调制蝶形泵浦驱动器(2151M)";
            }
            else
            {
                comboBoxGain.IsEnabled = false;
                buttonGain.IsEnabled = false;
                buttonOpenTEC.IsEnabled = false;

                groupBox2151_M.Header = "单路蝶形泵浦驱动器(2151)";
            }

            // Only the reply to the polling query is parsed; any other reply falls through to
            // clearing _cmd and the busy flag.
            if ("Query:All?" == _cmd)
            {
                // _startup is updated later in this parse, so these enables follow the startup
                // state of the previous frame.
                if (_startup)
                {
                    textBoxLD1H.IsEnabled = true;
                    textBoxLD1L.IsEnabled = true;
                    textBoxLD1T.IsEnabled = true;
                    buttonLD1H.IsEnabled = true;
                    buttonLD1L.IsEnabled = true;
                    buttonLD1T.IsEnabled = true;
                }
                else
                {
                    textBoxLD1H.IsEnabled = false;
                    textBoxLD1L.IsEnabled = false;
                    textBoxLD1T.IsEnabled = false;
                    buttonLD1H.IsEnabled = false;
                    buttonLD1L.IsEnabled = false;
                    buttonLD1T.IsEnabled = false;
                }

                // An incomplete reply frees the port but returns without clearing _cmd. On the next
                // tick _cmd is not "", so the timer clears it and marks the board offline, costing
                // one poll.
                if (data.Contains("QueryAll") && data.Contains("END"))
                {
                    // Element 0 is the head field, so the dataIndex values line up directly with
                    // the split positions.
                    string[] tempData = data.Split(',');

                    if ((int)dataIndex.LD1_state < tempData.Length - 1)
                    {
                        if ("1" == tempData[(int)dataIndex.LD1_state])
                        {
                            // Tag holds the over-current flag set further down by the previous
                            // frame. While it is 1, the on/off text is left alone so the red
                            // over-current display stays. Convert.ToInt32 of a null Tag gives 0.
                            if (System.Convert.ToInt32(buttonOpenLD1.Tag) == 0)
                            {
                                buttonOpenLD1.Content = "停止LD";
                                buttonOpenLD1.Background = new SolidColorBrush(Colors.YellowGreen);
                            }
                        }
                        else
                        {
                            if (System.Convert.ToInt32(buttonOpenLD1.Tag) == 0)
                            {
                                buttonOpenLD1.Content = "启动LD";
                                buttonOpenLD1.Background = new SolidColorBrush(Colors.White);
                            }
                        }
                    }

                    // 全局设置--自动启动
                    if ((int)dataIndex.Startup_enable < tempData.Length - 1)
                    {
                        if ("1" == tempData[(int)dataIndex.Startup_enable])
                        {
                            buttonOpenStartup.Content = "关闭自启动";
                            buttonOpenStartup.Background = new SolidColorBrush(Colors.YellowGreen);
                            _startup = true;
                        }
                        else
                        {
                            buttonOpenStartup.Content = "打开自启动";
                            buttonOpenStartup.Background = new SolidColorBrush(Colors.White);
                            _startup = false;
                        }
                    }

                    // Sets Tag for the next frame and, on over-current, overrides any LD text set
                    // above in this same frame.
                    if ((int)dataIndex.LD_OCP < tempData.Length - 1)
                    {
                        if ("1" == tempData[(int)dataIndex.LD_OCP])
                        {
                            buttonOpenLD1.Tag = 1;
                            buttonOpenLD1.Content = "LD过流";
                            buttonOpenLD1.Background = new SolidColorBrush(Colors.Red);
                        }
                        else
                        {
                            buttonOpenLD1.Tag = 0;
                        }
                    }

                    if ((int)dataIndex.TEC1_state < tempData.Length - 1)
                    {
                        if ("1" == tempData[(int)dataIndex.TEC1_state])
                        {
                            buttonOpenTEC.Content = "停止TEC";
                            buttonOpenTEC.Background = new SolidColorBrush(Colors.YellowGreen);
                        }
                        else
                        {
                            buttonOpenTEC.Content = "启动TEC";
                            buttonOpenTEC.Background = new SolidColorBrush(Colors.White);
                        }
                    }

                    // Device gain code to combo index: 0→3, 1→0, 2→2, 3→1; buttonGain_Click
                    // applies the reverse mapping. An unparsable field leaves tempNum at 0 and so
                    // selects index 3. Codes outside 0–3 keep the current selection.
                    if ((int)dataIndex.LD_Gain < tempData.Length - 1)
                    {
                        int tempNum = 0;
                        try
                        {
                            tempNum = System.Convert.ToInt32(tempData[(int)dataIndex.LD_Gain]);
                        }
                        catch { }

                        switch (tempNum)
                        {
                            case 0:
                                comboBoxGain.SelectedIndex = 3;
                                break;
                            case 1:
                                comboBoxGain.SelectedIndex = 0;
                                break;
                            case 2:
                                comboBoxGain.SelectedIndex = 2;
                                break;
                            case 3:
                                comboBoxGain.SelectedIndex = 1;
                                break;
                            default://error
                                break;
                        }
                    }
                    
                    // Units are appended for display. The current set buttons send the box text
                    // with its "A" still attached, while the ℃ and s suffixes are stripped before
                    // sending.
                    if ((int)dataIndex.LD1_current < tempData.Length - 1)
                    {
                        labelLD1Current.Content = tempData[(int)dataIndex.LD1_current] + "A";
                    }
                    if ((int)dataIndex.LD1_temperature < tempData.Length - 1)
                    {
                        labelLD1Temperature.Content = tempData[(int)dataIndex.LD1_temperature] + "℃";
                    }
                    if ((int)dataIndex.LD1_currentLimit < tempData.Length - 1)
                    {
                        textBoxLD1CurrentMax.Text = tempData[(int)dataIndex.LD1_currentLimit] + "A";
                    }
                    if ((int)dataIndex.LD1_currentSet < tempData.Length - 1)
                    {
                        textBoxLD1CurrentSet.Text = tempData[(int)dataIndex.LD1_currentSet] + "A";
                    }

                    if ((int)dataIndex.Startup_LD1H < tempData.Length - 1)
                    {
                        textBoxLD1H.Text = tempData[(int)dataIndex.Startup_LD1H] + "A";
                    }
                    if ((int)dataIndex.Startup_LD1T < tempData.Length - 1)
                    {
                        textBoxLD1T.Text = tempData[(int)dataIndex.Startup_LD1T] + "s";
                    }
                    if ((int)dataIndex.Startup_LD1L < tempData.Length - 1)
                    {
                        textBoxLD1L.Text = tempData[(int)dataIndex.Startup_LD1L] + "A";
                    }

                    if ((int)dataIndex.PD1 < tempData.Length - 1)
                    {
                        labelPD1Current.Content = tempData[(int)dataIndex.PD1] + "mA";
                    }
                    if ((int)dataIndex.PDE < tempData.Length - 1)
                    {
                        labelPDECurrent.Content = tempData[(int)dataIndex.PDE] + "mA";
                    }

                    if ((int)dataIndex.NTC_beta < tempData.Length - 1)
                    {
                        textBoxBeta.Text = tempData[(int)dataIndex.NTC_beta];
                    }
                    // Integer ohms over 1000 are shown in k. For example, 4700 becomes "4.7k" and
                    // 10000 becomes "10k", but 1000 stays "1000". A non-integer field throws, and
                    // the box keeps its old text. NtcR0Command turns the k form back into ohms.
                    if ((int)dataIndex.NTC_R0 < tempData.Length - 1)
                    {
                        double temp = 0;
                        try
                        {
                            temp = System.Convert.ToInt32(tempData[(int)dataIndex.NTC_R0]);

                            if (temp > 1000)
                            {
                                temp = temp / 1000;

                                textBoxR0.Text = temp.ToString() + "k";
                            }
                            else
                            {   
                                textBoxR0.Text = temp.ToString();
                            }
                        }
                        catch { }
                    }
                    if ((int)dataIndex.NTC_t0 < tempData.Length - 1)
                    {
                        textBoxt0.Text = tempData[(int)dataIndex.NTC_t0] + "℃";
                    }
                    if ((int)dataIndex.NTC_target < tempData.Length - 1)
                    {
                        textBoxTemperatureSet.Text = tempData[(int)dataIndex.NTC_target] + "℃";
                    }

                    // The field is milliseconds. For example, 90061000 ms becomes 90061 s, which
                    // is 1 day plus 3661 s, shown as "1d 01:01:01". On a parse failure all parts
                    // stay 0, so "0d 00:00:00" is shown.
                    if ((int)dataIndex.RunTime < tempData.Length - 1)
                    {
                        ulong day = 0, hour = 0, min = 0, sec = 0;
                        try
                        {
                            ulong runTime = System.Convert.ToUInt64(tempData[(int)dataIndex.RunTime]) / 1000;
                            day = runTime / (60 * 60 * 24);
                            ulong temp = runTime % (60 * 60 * 24);
                            hour = temp / (60 * 60);
                            min = (temp % (60 * 60)) / 60;
                            sec = (temp % (60 * 60)) % 60;
                        }
                        catch { }

                        _parentWindow.serialPortWindow.SetRunTime(day.ToString() + "d " + hour.ToString("D2") + ":" + min.ToString("D2") + ":" + sec.ToString("D2"));
                    }

                    if ((int)dataIndex.PCB_Temperature < tempData.Length - 1)
                    {
                        _parentWindow.serialPortWindow.SetTemperature(tempData[(int)dataIndex.PCB_Temperature]);
                    }
                    // The message appears on the 21st counted alarm frame. MessageBox.Show keeps
                    // the dispatcher running, so timer ticks still fire while it is open; _isBusy
                    // makes them return without sending.
                    if ((int)dataIndex.PCB_TemperatureAlarm < tempData.Length - 1)
                    {
                        if ("1" == tempData[(int)dataIndex.PCB_TemperatureAlarm])
                        {
                            temperatureAlarmCnt++;
                            if (temperatureAlarmCnt > 20)
                            {
                                _isBusy = true;
                                _parentWindow.serialPortWindow.TemperatureColor = Colors.Red;

                                System.Windows.MessageBox.Show("驱动板温度过高, 已关闭LD和TEC，请检查驱动板状态!");

                                _isBusy = false;
                                temperatureAlarmCnt = 0;
                            }
                        }
                        else
                        {
                            // The red marker is cleared by the first frame that reports no alarm.
                            if (_parentWindow.serialPortWindow.TemperatureColor == Colors.Red)
                            {
                                _parentWindow.serialPortWindow.TemperatureColor = Colors.Transparent;
                            }
                        }
                    }

                    // An empty tag adds nothing; otherwise the header reads like "...
                    // --->[tag]<---".
                    if ((int)dataIndex.TAG < tempData.Length - 1 && "" != tempData[(int)dataIndex.TAG])
                    {
                        groupBox2151_M.Header = groupBox2151_M.Header?.ToString() + " --->[";
                        groupBox2151_M.Header = groupBox2151_M.Header?.ToString() + tempData[(int)dataIndex.TAG];
                        groupBox2151_M.Header = groupBox2151_M.Header?.ToString() + "]<---";
                    }

                    if ((int)dataIndex.Out_LD1_current < tempData.Length - 1)
                    {
                        textBoxOut1.Text = tempData[(int)dataIndex.Out_LD1_current] + "A";
                    }
                }
                else
                {
                    _parentWindow.serialPortWindow.SetBusy(false);
                    return;
                }
            }

            // Clearing _cmd lets the next tick send a fresh query; releasing busy lets that tick
            // get past its guard.
            _cmd = "";
            _parentWindow.serialPortWindow.SetBusy(false);
        }

        /// <summary>
        /// 查询定时器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timerQuery_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // No query is sent while the port window is busy, debugging or sending, or while
                // this page is busy.
                if (_parentWindow.serialPortWindow.IsBusy || _parentWindow.serialPortWindow.IsDebug || _parentWindow.serialPortWindow.IsSend || _isBusy)
                {
                    return;
                }

                // A tick that finds _cmd still set means the previous query was never answered.
                // The query is dropped and the board marked offline, and the following tick sends
                // again. A closed port takes the same path.
                if ("" == _cmd && _parentWindow.serialPortWindow.GetIsOpen())
                {
                    _cmd = "Query:All?";
                    Send(_cmd);
                    _parentWindow.serialPortWindow.SetOnline(true);
                }
                else
                {
                    _cmd = "";
                    _parentWindow.serialPortWindow.SetOnline(false);
                }
            }
            catch (System.Exception ex)
            {
                // Any exception stops polling. It only resumes through StartTimerQuery, from page
                // load, text box focus loss or the gain button.
                StopTimerQuery();
                System.Windows.MessageBox.Show("[2151/2151M timerQuery_Tick] " + ex.Message);
            }
        }

        /// <summary>
        /// 初始化定时器
        /// </summary>
        private void Init_Timer()
        {
            // This interval is also the spacing of queries, and sets how soon an unanswered query
            // is given up.
            timerQuery.Interval = System.TimeSpan.FromMilliseconds(100); //设置计时器时间间隔
            timerQuery.Tick += new System.EventHandler(timerQuery_Tick);
            StopTimerQuery();
        }

        /// <summary>
        /// 打开查询定时器
        /// </summary>
        public void StartTimerQuery()
        {
            // Queued on the dispatcher so callers on other threads can use it; the timer is not
            // yet running when this returns.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (!timerQuery.IsEnabled)
                {
                    timerQuery.Start();
                }
            }));
        }

        /// <summary>
        /// 关闭查询定时器
        /// </summary>
        public void StopTimerQuery()
        {
            // Also queued, so the timer stops only when the dispatcher runs this, not when the
            // call returns.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                timerQuery.Stop();
            }));
        }

        /// <summary>
        /// 发 送
        /// </summary>
        /// <param name="cmd"></param>
        private void Send(string cmd)
        {
            // Used only for the polling query, whose reply Communication parses.
            _parentWindow.serialPortWindow.Send(cmd);
        }

        /// <summary>
        /// 发 送
        /// </summary>
        /// <param name="cmd"></param>
        private void SendCmd(string cmd)
        {
            // Used for all user set commands.
            _parentWindow.serialPortWindow.SendCmd(cmd);
        }

        private void buttonLD1CurrentMax_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Sends the box text as shown, including the "A" suffix that parsing added.
            SendCmd("LD:LIMit:CURRent " + textBoxLD1CurrentMax.Text);
        }

        private void buttonLD1CurrentSet_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SendCmd("LD:CURRent " + textBoxLD1CurrentSet.Text);
        }

        private void buttonGain_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The gain is sent only while _isBusy is set; otherwise the click does nothing. After
            // sending, it restarts polling and clears the busy flag.
            if (_isBusy)
            {
                int num = 1;
                switch (comboBoxGain.SelectedIndex)
                {
                    case 0:
                        num = 1;
                        break;
                    case 1:
                        num = 3;
                        break;
                    case 2:
                        num = 2;
                        break;
                    case 3:
                        num = 0;
                        break;
                    default:
                        num = 1;
                        break;
                }

                SendCmd("LD:GAin " + num);
                StartTimerQuery();
                _isBusy = false;
            }
        }

        private void buttonTemperatureSet_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The ℃ suffix added by parsing is removed so only the number is sent.
            SendCmd("TEC:TempSet " + textBoxTemperatureSet.Text.Replace("℃", ""));
        }

        private void buttonBeta_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SendCmd("TEC:NTC:Beta " + textBoxBeta.Text);
        }

        private void buttont0_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The ℃ suffix is removed as for the target temperature.
            SendCmd("TEC:NTC:T0 " + textBoxt0.Text.Replace("℃", ""));
        }

        private void buttonR0_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SendCmd(NtcR0Command(textBoxR0.Text));
        }

        /// <summary>
        /// The R0 Set command for the text of an R0 box, which shows values over 1000 in k. The
        /// 2151A and 3160 pages send their R0 through this too.
        /// </summary>
        public static string NtcR0Command(string text)
        {
            // With a k, the number is scaled back to ohms and rounded, so "4.7k" gives 4700 even
            // though 4.7 * 1000 is not exact in double. If the remainder does not parse, each k is
            // replaced by "000" as text.
            if (text.Contains("k"))
            {
                double kiloOhm;
                if (double.TryParse(text.Replace("k", ""), out kiloOhm))
                {
                    return "TEC:NTC:R0 " + System.Math.Round(kiloOhm * 1000).ToString();
                }
                else
                {
                    return "TEC:NTC:R0 " + text.Replace("k","000");
                }
            }
            else
            {
                // Without a k, the text is sent unchanged as ohms.
                return "TEC:NTC:R0 " + text;
            }
        }

        private void buttonLD1H_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Sends the box text with its "A" suffix, as shown.
            SendCmd("STARTup:LD:HIGHcurrent " + textBoxLD1H.Text);
        }

        private void buttonLD1L_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SendCmd("STARTup:LD:LOWcurrent " + textBoxLD1L.Text);
        }

        private void buttonLD1T_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The "s" suffix added by parsing is removed before sending.
            SendCmd("STARTup:LD:HOLDTime " + textBoxLD1T.Text.Replace("s", ""));
        }

        private void buttonRestart_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SendCmd("STARTup:RESTart");
        }

        private void buttonOpenStartup_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The label is set from the last polled state, so a click requests the opposite of
            // what the board last reported.
            if ("打开自启动" == buttonOpenStartup.Content.ToString())
            {
                SendCmd("STARTup:ENABle 1");
            }
            else
            {
                SendCmd("STARTup:ENABle 0");
            }
        }

        private void buttonOpenLD1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Both the stopped text and the over-current text send an enable. Only the running
            // text sends a disable.
            if ("启动LD" == buttonOpenLD1.Content.ToString())
            {
                SendCmd("OUTPut:STATe:LD 1");
            }
            else if ("LD过流" == buttonOpenLD1.Content.ToString())
            {
                SendCmd("OUTPut:STATe:LD 1");
            }
            else
            {
                SendCmd("OUTPut:STATe:LD 0\r\n");
            }
        }

        private void buttonOpenTEC_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // As with the LD button, the label from the last poll decides which state is
            // requested.
            if ("启动TEC" == buttonOpenTEC.Content.ToString())
            {
                SendCmd("OUTPut:STATe:TEC 1");
            }
            else
            {
                SendCmd("OUTPut:STATe:TEC 0\r\n");
            }
        }

        private void buttonOut1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Sends the box text with its "A" suffix, as shown.
            SendCmd("EXTern:ENable:THreshold:LD1:Curr " + textBoxOut1.Text);
        }

        private void textBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Communication rewrites these text boxes on every frame. Pausing here keeps it from
            // replacing what the user is typing.
            _isBusy = true;
            StopTimerQuery();
            _parentWindow.serialPortWindow.textBoxInfo.AppendText("Setting...\r\n");
        }

        private void textBox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            _isBusy = false;
            // Blocks the UI thread for one timer interval before polling is queued to restart.
            Thread.Sleep(100);
            StartTimerQuery();
        }

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Polling runs only while the page is loaded.
            StartTimerQuery();
        }

        private void Page_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            StopTimerQuery();
        }
    }
}
