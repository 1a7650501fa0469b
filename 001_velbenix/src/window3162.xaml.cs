/*
 * Runs a settings and status page for two channels labelled LD1 and LD2 over the owner window's
 * serial port. A 100 ms DispatcherTimer sends a "Query:All?" poll whenever no command is pending
 * and neither the port window nor this page is busy. Communication splits the comma-separated
 * reply into labels, text boxes, button captions, the group header and the port window's run time
 * and temperature. The field _cmd links the two halves: the tick sets it before sending,
 * Communication parses only while it still holds the query, and either side clears it so the next
 * poll can go out. Button handlers send setting or toggle commands built from the current box text
 * or from the captions the last reply set. Focus handlers pause polling while a box is edited, and
 * the page starts and stops the timer as it loads and unloads.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace velbenix
{
    public partial class Window3162 : Page, InterfaceCommunication
    {
        /// <summary>
        /// Command awaiting a reply, with the empty string meaning none. The timer sets it to the
        /// query before sending. Communication or a later tick clears it, so a reply or a missed
        /// reply lets the next poll go out.
        /// </summary>
        string _cmd = "";
        private DispatcherTimer timerQuery = new DispatcherTimer();
        /// <summary>
        /// Page-level lock checked by the timer tick. It is set while a text box has focus and
        /// while the temperature alarm box is open, so no poll is sent then.
        /// </summary>
        private bool _isBusy = false;
        /// <summary>
        /// Owner whose serialPortWindow does all sending and holds the busy, debug, send, online,
        /// run-time and temperature state.
        /// </summary>
        private MainWindow _parentWindow;
        /// <summary>
        /// Field positions in the comma-split reply, so each member's value is the array index
        /// read. For example LD1_state is 5, RunTime is 20 and PCB_TemperatureAlarm is 28.
        /// Inserting a member shifts every later index, so the order must match the reply.
        /// </summary>
        enum dataIndex
        {
            head,
            LD1_current,
            LD1_voltageLimit,
            LD1_currentLimit,
            LD1_currentSet,
            LD1_state,
            LD2_current,
            LD2_voltageLimit,
            LD2_currentLimit,
            LD2_currentSet,
            LD2_state,
            Startup_enable,
            Startup_LD1H,
            Startup_LD1L,
            Startup_LD1T,
            Startup_LD2H,
            Startup_LD2L,
            Startup_LD2T,
            LD1_Voltage,
            LD2_Voltage,
            RunTime,
            Product,
            Startup_LD12T,
            Startup_isSoft,
            TAG,
            PCB_Temperature,
            Out_LD1_current,
            Out_LD2_current,
            PCB_TemperatureAlarm,
            /// <summary>
            /// Value 29. Every read below requires index &lt; Length - 1, so the last field of a
            /// reply is never read as a value. A full 30-field reply yields indices 0 to 28.
            /// </summary>
            end,
        }

        /// <summary>
        /// Keeps the owner and wires the timer, which Init_Timer leaves stopped; polling starts
        /// from Page_Loaded.
        /// </summary>
        public Window3162(MainWindow parent)
        {
            InitializeComponent();
            _parentWindow = parent;
            Init_Timer();
        }

        /// <summary>
        /// Set from the Startup_enable field. The enable block near the top of Communication reads
        /// it before this reply's field is parsed, so those controls follow the previous reply.
        /// </summary>
        bool _startup; // 1:开机生效
        /// <summary>
        /// Handles a reply from the port window. It parses only when _cmd still holds the query;
        /// otherwise it just clears _cmd and calls SetBusy(false).
        /// </summary>
        public void Communication(string cmd, string data, string currentProduct, List<byte> input)
        {
            if (_cmd == "Query:All?")
            {
                // A reply lacking either marker is dropped without clearing _cmd. The next tick
                // then finds _cmd set, clears it and reports offline.
                if (!data.Contains("QueryAll")
                    || !data.Contains("END"))
                {
                    _parentWindow.serialPortWindow.SetBusy(false);
                    return;
                }

                string[] dataQueue = data.Split(',');

                // 关闭自启动，其他设置项不可用
                if (_startup == true)
                {
                    // The startup H/L/T boxes, their buttons, the LD12-T button and the soft-start
                    // button are editable only while the last seen startup flag is on.
                    textBoxLD1H.IsEnabled = true;
                    textBoxLD1L.IsEnabled = true;
                    textBoxLD1T.IsEnabled = true;
                    buttonLD1H.IsEnabled = true;
                    buttonLD1L.IsEnabled = true;
                    buttonLD1T.IsEnabled = true;
                    buttonLD12T.IsEnabled = true;

                    textBoxLD2H.IsEnabled = true;
                    textBoxLD2L.IsEnabled = true;
                    textBoxLD2T.IsEnabled = true;
                    buttonLD2H.IsEnabled = true;
                    buttonLD2L.IsEnabled = true;
                    buttonLD2T.IsEnabled = true;
                    buttonOpenStartupSoft.IsEnabled = true;
                }
                else
                {
                    textBoxLD1H.IsEnabled = false;
                    textBoxLD1L.IsEnabled = false;
                    textBoxLD1T.IsEnabled = false;
                    buttonLD1H.IsEnabled = false;
                    buttonLD1L.IsEnabled = false;
                    buttonLD1T.IsEnabled = false;
                    buttonLD12T.IsEnabled = false;

                    textBoxLD2H.IsEnabled = false;
                    textBoxLD2L.IsEnabled = false;
                    textBoxLD2T.IsEnabled = false;
                    buttonLD2H.IsEnabled = false;
                    buttonLD2L.IsEnabled = false;
                    buttonLD2T.IsEnabled = false;
                    buttonOpenStartupSoft.IsEnabled = false;
                }

                // LD1开启状态
                if ((int)dataIndex.LD1_state < dataQueue.Length - 1)
                {
                    // The guard above leaves this control unchanged when the reply is too short.
                    // Any value other than "1" counts as stopped. The caption set here is what
                    // buttonOpenLD1_Click compares against.
                    if (dataQueue[(int)dataIndex.LD1_state] == "1")
                    {
                        buttonOpenLD1.Content = "停止LD1";
                        buttonOpenLD1.Background = new SolidColorBrush(System.Windows.Media.Colors.YellowGreen);
                    }
                    else
                    {
                        buttonOpenLD1.Content = "启动LD1";
                        buttonOpenLD1.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
                    }
                }

                // LD2开启状态
                if ((int)dataIndex.LD2_state < dataQueue.Length - 1)
                {
                    if (dataQueue[(int)dataIndex.LD2_state] == "1")
                    {
                        buttonOpenLD2.Content = "停止LD2";
                        buttonOpenLD2.Background = new SolidColorBrush(System.Windows.Media.Colors.YellowGreen);
                    }
                    else
                    {
                        buttonOpenLD2.Content = "启动LD2";
                        buttonOpenLD2.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
                    }
                }

                // 自启动状态
                if ((int)dataIndex.Startup_enable < dataQueue.Length - 1)
                {
                    // Also sets _startup, which the enable block applies on the next reply.
                    if (dataQueue[(int)dataIndex.Startup_enable] == "1")
                    {
                        buttonOpenStartup.Content = "关闭自启动";
                        buttonOpenStartup.Background = new SolidColorBrush(System.Windows.Media.Colors.YellowGreen);
                        _startup = true;
                    }
                    else
                    {
                        buttonOpenStartup.Content = "打开自启动";
                        buttonOpenStartup.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
                        _startup = false;
                    }
                }

                // LD1当前设定电流
                if ((int)dataIndex.LD1_current < dataQueue.Length - 1)
                {
                    // Values are shown exactly as received with a unit appended; no number is
                    // parsed.
                    labelLD1Current.Content = dataQueue[(int)dataIndex.LD1_current] + "A";
                }

                // LD2当前设定电流
                if ((int)dataIndex.LD2_current < dataQueue.Length - 1)
                {
                    labelLD2Current.Content = dataQueue[(int)dataIndex.LD2_current] + "A";
                }

                // LD1最大工作电压
                if ((int)dataIndex.LD1_voltageLimit < dataQueue.Length - 1)
                {
                    // The "V" suffix stays in the box, and buttonLD1VoltageMax_Click sends the box
                    // text as it stands.
                    textBoxLD1VoltageMax.Text = dataQueue[(int)dataIndex.LD1_voltageLimit] + "V";
                }

                // LD2最大工作电压
                if ((int)dataIndex.LD2_voltageLimit < dataQueue.Length - 1)
                {
                    textBoxLD2VoltageMax.Text = dataQueue[(int)dataIndex.LD2_voltageLimit] + "V";
                }

                // LD1最大工作电流
                if ((int)dataIndex.LD1_currentLimit < dataQueue.Length - 1)
                {
                    textBoxLD1CurrentMax.Text = dataQueue[(int)dataIndex.LD1_currentLimit] + "A";
                }

                // LD1目标工作电流
                if ((int)dataIndex.LD1_currentSet < dataQueue.Length - 1)
                {
                    textBoxLD1CurrentSet.Text = dataQueue[(int)dataIndex.LD1_currentSet] + "A";
                }

                // LD2最大工作电流
                if ((int)dataIndex.LD2_currentLimit < dataQueue.Length - 1)
                {
                    textBoxLD2CurrentMax.Text = dataQueue[(int)dataIndex.LD2_currentLimit] + "A";
                }

                // LD2目标工作电流
                if ((int)dataIndex.LD2_currentSet < dataQueue.Length - 1)
                {
                    textBoxLD2CurrentSet.Text = dataQueue[(int)dataIndex.LD2_currentSet] + "A";
                }

                // LD1-H
                if ((int)dataIndex.Startup_LD1H < dataQueue.Length - 1)
                {
                    textBoxLD1H.Text = dataQueue[(int)dataIndex.Startup_LD1H] + "A";
                }

                // LD1-T
                if ((int)dataIndex.Startup_LD1T < dataQueue.Length - 1)
                {
                    // Time fields get an "s" suffix, which the matching click handlers strip
                    // before sending.
                    textBoxLD1T.Text = dataQueue[(int)dataIndex.Startup_LD1T] + "s";
                }

                // LD1-L
                if ((int)dataIndex.Startup_LD1L < dataQueue.Length - 1)
                {
                    textBoxLD1L.Text = dataQueue[(int)dataIndex.Startup_LD1L] + "A";
                }

                // LD2-H
                if ((int)dataIndex.Startup_LD2H < dataQueue.Length - 1)
                {
                    textBoxLD2H.Text = dataQueue[(int)dataIndex.Startup_LD2H] + "A";
                }

                // LD2-T
                if ((int)dataIndex.Startup_LD2T < dataQueue.Length - 1)
                {
                    textBoxLD2T.Text = dataQueue[(int)dataIndex.Startup_LD2T] + "s";
                }

                // LD2-L
                if ((int)dataIndex.Startup_LD2L < dataQueue.Length - 1)
                {
                    textBoxLD2L.Text = dataQueue[(int)dataIndex.Startup_LD2L] + "A";
                }

                // LD1电压
                if ((int)dataIndex.LD1_Voltage < dataQueue.Length - 1)
                {
                    labelLD1Voltage.Content = dataQueue[(int)dataIndex.LD1_Voltage] + "V";
                }

                // LD2电压
                if ((int)dataIndex.LD2_Voltage < dataQueue.Length - 1)
                {
                    labelLD2Voltage.Content = dataQueue[(int)dataIndex.LD2_Voltage] + "V";
                }

                // LD12-T
                if ((int)dataIndex.Startup_LD12T < dataQueue.Length - 1)
                {
                    textBoxLD12T.Text = dataQueue[(int)dataIndex.Startup_LD12T] + "s";
                }

                // 运行时间
                if ((int)dataIndex.RunTime < dataQueue.Length - 1)
                {
                    // The reply field is in milliseconds. Example: 90061000 gives 90061 s, which
                    // is 1 day, leaving 3661, which is 1 h, leaving 61, which is 1 min and 1 s.
                    // The result is shown as "1d 01:01:01".
                    ulong time_info_s = 0;
                    ulong time_d = 0;
                    ulong time_h = 0;
                    ulong time_m = 0;
                    ulong time_s = 0;
                    try
                    {
                        time_info_s = Convert.ToUInt64(dataQueue[(int)dataIndex.RunTime]) / 1000;
                        time_d = time_info_s / (3600 * 24);
                        time_info_s = time_info_s % (3600 * 24);
                        time_h = time_info_s / 3600;
                        time_info_s = time_info_s % 3600;
                        time_m = time_info_s / 60;
                        time_info_s = time_info_s % 60;
                        time_s = time_info_s;
                    }
                    catch (Exception) { }
                    // D2 pads hours, minutes and seconds to two digits; days are not padded.
                    string time = time_d.ToString() + "d " + time_h.ToString("D2") + ":" + time_m.ToString("D2") + ":" + time_s.ToString("D2");
                    _parentWindow.serialPortWindow.SetRunTime(time);
                }

                // 输出电流
                if ((int)dataIndex.Out_LD1_current < dataQueue.Length - 1)
                {
                    textBoxOut1.Text = dataQueue[(int)dataIndex.Out_LD1_current] + "A";
                }
                if ((int)dataIndex.Out_LD2_current < dataQueue.Length - 1)
                {
                    textBoxOut2.Text = dataQueue[(int)dataIndex.Out_LD2_current] + "A";
                }

                // 温度读取
                if ((int)dataIndex.PCB_Temperature < dataQueue.Length - 1)
                {
                    _parentWindow.serialPortWindow.SetTemperature(dataQueue[(int)dataIndex.PCB_Temperature]);
                }

                // TAG
                if ((int)dataIndex.TAG < dataQueue.Length - 1)
                {
                    // The header is reset to the base text on every reply and the tag, if
                    // non-empty, is appended between markers. An empty tag therefore removes any
                    // earlier suffix.
                    groupBox3162.Header = "16A双路泵浦驱动器(3162)";
                    if (dataQueue[(int)dataIndex.TAG] != "")
                    {
                        groupBox3162.Header += " --->[";
                        groupBox3162.Header += dataQueue[(int)dataIndex.TAG];
                        groupBox3162.Header += "]<---";
                    }
                }

                // 软启动状态
                if ((int)dataIndex.Startup_isSoft < dataQueue.Length - 1)
                {
                    // With soft start on, the startup fields are relabelled as target current,
                    // step current and step interval. Otherwise they show the LD1-H/L/T and
                    // LD2-H/L/T captions. The button caption set here decides what
                    // buttonOpenStartupSoft_Click sends.
                    if (dataQueue[(int)dataIndex.Startup_isSoft] == "1")
                    {
                        buttonOpenStartupSoft.Content = "关闭软启动";
                        buttonOpenStartupSoft.Background = new SolidColorBrush(System.Windows.Media.Colors.YellowGreen);

                        // 启动软件切换为启动脚本模式
                        labelLD1H.Content = "目标电流:";
                        labelLD1L.Content = "步进电流:";
                        labelLD1T.Content = "步进间隔:";
                        labelLD2H.Content = "目标电流:";
                        labelLD2L.Content = "步进电流:";
                        labelLD2T.Content = "步进间隔:";
                    }
                    else
                    {
                        buttonOpenStartupSoft.Content = "打开软启动";
                        buttonOpenStartupSoft.Background = new SolidColorBrush(System.Windows.Media.Colors.White);

                        labelLD1H.Content = "LD1-H:";
                        labelLD1L.Content = "LD1-L:";
                        labelLD1T.Content = "LD1-T:";
                        labelLD2H.Content = "LD2-H:";
                        labelLD2L.Content = "LD2-L:";
                        labelLD2T.Content = "LD2-T:";
                    }
                }

                // 温度预警
                if ((int)dataIndex.PCB_TemperatureAlarm < dataQueue.Length - 1)
                {
                    if (dataQueue[(int)dataIndex.PCB_TemperatureAlarm] == "1")
                    {
                        // Counts replies with the alarm flag set. The counter resets only after
                        // the box is shown, not when the flag returns to 0. So the 21st flagged
                        // reply in total triggers it, whether or not the flagged replies were
                        // consecutive. At one reply per 100 ms tick, a sustained alarm takes at
                        // least about 2.1 s.
                        temperatureAlarmCnt++;

                        if (temperatureAlarmCnt > 20)
                        {
                            // _isBusy is raised around the modal box so that any tick running
                            // while it is open returns without polling.
                            _isBusy = true;
                            _parentWindow.serialPortWindow.TemperatureColor = Colors.Red;
                            MessageBox.Show("驱动板温度过高, 已关闭LD，请检查驱动板状态!");
                            _isBusy = false;
                            temperatureAlarmCnt = 0;
                        }
                    }
                    else if (_parentWindow.serialPortWindow.TemperatureColor == Colors.Red)
                    {
                        _parentWindow.serialPortWindow.TemperatureColor = Colors.Transparent;
                    }
                }
            }

            // Reached on every path except the rejected-reply return, so the next tick can send a
            // fresh query.
            _cmd = "";
            _parentWindow.serialPortWindow.SetBusy(false);
        }
        
        /// <summary>
        /// Number of replies with the temperature alarm flag set since the last alarm box.
        /// </summary>
        int temperatureAlarmCnt = 0;
        #region 定时器
        /// <summary>
        /// Skips while the port window reports busy, debug or send, or this page is busy. With no
        /// pending command and an open port it sends the query and marks online. If the previous
        /// query is still pending or the port is closed, it clears _cmd and marks offline. A lost
        /// reply therefore costs one tick before the next query.
        /// </summary>
        private void timerQuery_Tick(object sender, EventArgs e)
        {
            try
            {
                if (_parentWindow.serialPortWindow.IsBusy
                    || _parentWindow.serialPortWindow.IsDebug
                    || _parentWindow.serialPortWindow.IsSend
                    || _isBusy)
                {
                    return;
                }
                if (_cmd == "" && _parentWindow.serialPortWindow.GetIsOpen())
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
            catch (Exception ex)
            {
                // Any exception stops polling until StartTimerQuery runs again, from Page_Loaded
                // or a text box losing focus.
                StopTimerQuery();
                MessageBox.Show("[3162 timerQuery_Tick] " + ex.Message);
            }
        }

        private void Init_Timer()
        {
            // 100 ms period. Together with the pending-command rule this allows at most one query
            // per tick.
            timerQuery.Interval = TimeSpan.FromMilliseconds(100);
            timerQuery.Tick += timerQuery_Tick;
            StopTimerQuery();
        }

        public void StartTimerQuery()
        {
            // Queued with BeginInvoke, so the start runs on the page's dispatcher thread whatever
            // thread calls this. The IsEnabled check leaves a running timer alone.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!timerQuery.IsEnabled)
                {
                    timerQuery.Start();
                }
            }));
        }

        public void StopTimerQuery()
        {
            // Also queued, so the stop happens after the current handler returns rather than
            // immediately.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                timerQuery.Stop();
            }));
        }
        #endregion

        private void Send(string cmd)
        {
            // Used only for the poll query. Settings go through SendCmd and never set _cmd.
            _parentWindow.serialPortWindow.Send(cmd);
        }
        private void SendCmd(string cmd)
        {
            _parentWindow.serialPortWindow.SendCmd(cmd);
        }
        #region 设置前锁定定时器查询
        private void textBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Each reply rewrites the boxes with device values, so focus pauses polling. _isBusy
            // blocks ticks at once, since the queued stop is not immediate.
            _isBusy = true;
            StopTimerQuery();
            _parentWindow.serialPortWindow.textBoxInfo.AppendText("Setting...\r\n");
        }

        private void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            _isBusy = false;
            // Blocks the UI thread for 100 ms before the timer restart is queued.
            Thread.Sleep(100);
            StartTimerQuery();
        }
        #endregion

        private void buttonLD1VoltageMax_Click(object sender, RoutedEventArgs e)
        {
            // Sends the box text verbatim, including any "V" suffix Communication appended.
            SendCmd("LD1:LIMit:VOLTage " + textBoxLD1VoltageMax.Text);
        }
        private void buttonLD1CurrentMax_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("LD1:LIMit:CURRent " + textBoxLD1CurrentMax.Text);
        }
        private void buttonLD1CurrentSet_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("LD1:CURRent " + textBoxLD1CurrentSet.Text);
        }
        private void buttonLD1H_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("STARTup:LD1:HIGHcurrent " + textBoxLD1H.Text);
        }
        private void buttonLD1L_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("STARTup:LD1:LOWcurrent " + textBoxLD1L.Text);
        }
        private void buttonLD1T_Click(object sender, RoutedEventArgs e)
        {
            // Replace removes every "s", e.g. "12s" becomes "12".
            SendCmd("STARTup:LD1:HOLDTime " + textBoxLD1T.Text.Replace("s", ""));
        }
        private void buttonLD12T_Click(object sender, RoutedEventArgs e)
        {
            // Same "s" stripping for the LD12-T time shown by Communication.
            SendCmd("STARTup:LD12T " + textBoxLD12T.Text.Replace("s", ""));
        }
        private void buttonLD2VoltageMax_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("LD2:LIMit:VOLTage " + textBoxLD2VoltageMax.Text);
        }
        private void buttonLD2CurrentMax_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("LD2:LIMit:CURRent " + textBoxLD2CurrentMax.Text);
        }
        private void buttonLD2CurrentSet_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("LD2:CURRent " + textBoxLD2CurrentSet.Text);
        }
        private void buttonLD2H_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("STARTup:LD2:HIGHcurrent " + textBoxLD2H.Text);
        }
        private void buttonLD2L_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("STARTup:LD2:LOWcurrent " + textBoxLD2L.Text);
        }
        private void buttonLD2T_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("STARTup:LD2:HOLDTime " + textBoxLD2T.Text.Replace("s", ""));
        }
        /// <summary>
        /// 自动启动
        /// </summary>
        private void buttonRestart_Click(object sender, RoutedEventArgs e)
        {
            // Sends the restart command once, independent of any shown state.
            SendCmd("STARTup:RESTart\r\n");
        }
        /// <summary>
        /// 打开自动启动
        /// </summary>
        private void buttonOpenStartup_Click(object sender, RoutedEventArgs e)
        {
            // Toggles from the caption the last reply set. "打开自启动" means startup was reported off,
            // so 1 is sent; any other caption sends 0.
            if (buttonOpenStartup.Content.ToString() == "打开自启动")
            {
                SendCmd("STARTup:ENABle 1\r\n");
            }
            else
            {
                SendCmd("STARTup:ENABle 0\r\n");
            }
        }
        private void buttonOpenLD1_Click(object sender, RoutedEventArgs e)
        {
            // "启动LD1" means LD1 was last reported stopped, so 1 is sent; otherwise 0 is sent.
            if (buttonOpenLD1.Content.ToString() == "启动LD1")
            {
                SendCmd("OUTPut:STATe:LD1 1\r\n");
            }
            else
            {
                SendCmd("OUTPut:STATe:LD1 0\r\n");
            }
        }
        private void buttonOpenLD2_Click(object sender, RoutedEventArgs e)
        {
            // Same caption-based toggle for LD2.
            if (buttonOpenLD2.Content.ToString() == "启动LD2")
            {
                SendCmd("OUTPut:STATe:LD2 1\r\n");
            }
            else
            {
                SendCmd("OUTPut:STATe:LD2 0\r\n");
            }
        }

        private void buttonOut1_Click(object sender, RoutedEventArgs e)
        {
            // The box holds the Out_LD1_current field plus "A". Clicking sends that text as the
            // LD1 threshold.
            SendCmd("EXTern:ENable:THreshold:LD1:Curr " + textBoxOut1.Text);
        }
        private void buttonOut2_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("EXTern:ENable:THreshold:LD2:Curr " + textBoxOut2.Text);
        }

        private void buttonOpenStartupSoft_Click(object sender, RoutedEventArgs e)
        {
            // Sends 1 while the caption shows soft start off, otherwise 0.
            if (buttonOpenStartupSoft.Content.ToString() == "打开软启动")
            {
                SendCmd("STARTup:SOFTstart 1");
            }
            else
            {
                SendCmd("STARTup:SOFTstart 0");
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Polling runs only while the page is loaded.
            StartTimerQuery();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            StopTimerQuery();
        }
    }
}
