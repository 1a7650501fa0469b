/*
 * Shows and edits the settings of a device with two LD and two TEC channels, using the parent
 * window's serial link. A 100 ms DispatcherTimer sends "Query:All?" whenever the serial window and
 * this page are not busy and no query is pending. Communication then splits the comma-separated
 * reply at the dataIndex positions. It writes each field into labels, text boxes and toggle-button
 * captions, and into the serial window's run time, temperature and alarm colour. Button handlers
 * send single commands made of a fixed prefix plus a text box's text or a choice based on a
 * caption, so toggles request the opposite of what the caption shows. _cmd, _isBusy, _startup and
 * _pulse are shared by the timer, the reply handler and the focus handlers, and editing a text box
 * pauses polling until focus leaves it.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Threading;

namespace velbenix
{
    /// <summary>
    /// Window2152.xaml 的交互逻辑
    /// </summary>
    public partial class Window2152 : Page, InterfaceCommunication
    {
        /// <summary>
        /// Set while a text box has focus or the temperature warning box is open. timerQuery_Tick
        /// returns early while it is true, so no query is sent.
        /// </summary>
        private bool _isBusy = false;

        /// <summary>
        /// Owner window. Every send, busy/online flag and status display goes through its
        /// serialPortWindow.
        /// </summary>
        private MainWindow _parentWindow;

        /// <summary>
        /// Command awaiting a reply: "Query:All?" after the timer sends one, otherwise empty.
        /// Communication parses a reply only while this holds the query text, and the timer sends a
        /// new query only when it is empty.
        /// </summary>
        private string _cmd = "";

        /// <summary>
        /// Startup and pulse-scan enable flags taken from the Startup_enable and Pulse_enable reply
        /// fields. They gate the startup and pulse group boxes and decide which reply fields fill
        /// textBoxLD1H and textBoxLD1T.
        /// </summary>
        private bool _startup = false;
        private bool _pulse = false;

        /// <summary>
        /// Counts replies whose PCB_TemperatureAlarm field is "1". A "0" reply does not reset it,
        /// so alarms need not be consecutive. It returns to zero only after the warning is shown on
        /// the 21st count.
        /// </summary>
        private int temperatureAlarmCnt = 0;

        /// <summary>
        /// Field positions in the comma-separated query reply; each member's value is the index
        /// used on datas. With head at 0, PD2L is 52, so every field is read only when the split
        /// reply has at least 54 parts, because the last part is never read as a value. Product and
        /// end are never read here.
        /// </summary>
        private enum dataIndex
        {
            head = 0,

            LD1_current,
            LD1_temperature,
            LD1_currentLimit,
            LD1_currentSet,
            LD1_state,
            TEC1_state,

            LD2_current,
            LD2_temperature,
            LD2_currentLimit,
            LD2_currentSet,
            LD2_state,
            TEC2_state,

            Frequency,

            Startup_enable,
            Pulse_enable,
            Pulse_SFR,

            Startup_LD1H,
            Startup_LD1L,
            Startup_LD1T,

            Startup_LD2H,
            Startup_LD2L,
            Startup_LD2T,

            Pulse_FSH,
            Pulse_FSL,
            Pulse_CSH,
            Pulse_CSL,
            Pulse_CSp,
            Pulse_CSpT,
            Pulse_LLT,
            Pulse_LD1H,
            Pulse_LD1T,

            Pulse_state,

            PD1,
            PD2,
            PDE,
            Pulse_LLR,

            RunTime,
            Pulse_FUp,

            Out_LD1_current,
            Out_LD2_current,

            Product,

            Startup_LD12T,

            TAG,
            PCB_Temperature,
            PCB_TemperatureAlarm,

            PHT,
            PD0H,
            PD0L,
            PD1H,
            PD1L,
            PD2H,
            PD2L,

            end,
        };

        /// <summary>
        /// Poll timer. Init_Timer sets its interval and handler; Page_Loaded, Page_Unloaded and the
        /// text box focus handlers start and stop it.
        /// </summary>
        private DispatcherTimer timerQuery = new DispatcherTimer();

        /// <summary>
        /// Stores the parent before Init_Timer so later ticks can reach serialPortWindow. The timer
        /// stays off until Page_Loaded starts it.
        /// </summary>
        public Window2152(MainWindow parent)
        {
            InitializeComponent();
            _parentWindow = parent;

            Init_Timer();
        }

        /// <summary>
        /// Only a reply that arrives while "Query:All?" is pending gets parsed. Any other call just
        /// clears _cmd and releases the serial window's busy flag. cmd, currentProduct and input
        /// are not used.
        /// </summary>
        public void Communication(string cmd, string data, string currentProduct, List<byte> input)
        {
            if (_cmd == "Query:All?")
            {
                // The group boxes are enabled from _startup and _pulse as they stood before this
                // reply is read, so a change reported now shows in the groups on the next parsed
                // reply. Pulse needs startup: with startup off, both groups are disabled.
                if (_startup)
                {
                    groupStartup.IsEnabled = true;
                    if (_pulse)
                    {
                        groupPulse.IsEnabled = true;
                    }
                    else
                    {
                        groupPulse.IsEnabled = false;
                    }
                }
                else
                {
                    groupStartup.IsEnabled = false;
                    groupPulse.IsEnabled = false;
                }

                // Both markers may appear anywhere in data. On a miss, busy is released but _cmd
                // keeps the query text. The next free tick then takes the else branch, clears _cmd
                // and reports offline, and the tick after that queries again.
                if (!data.Contains("QueryAll") || !data.Contains("END"))
                {
                    _parentWindow.serialPortWindow.SetBusy(false);
                    return;
                }

                // Every read below checks index < datas.Length - 1, which skips the trailing part
                // and any field a short reply lacks. For example, a reply split into 14 parts
                // fills indexes 1 to 12 and leaves Frequency (13) and every later control
                // unchanged.
                string[] datas = data.Split(',');
                if ((int)dataIndex.LD1_state < datas.Length - 1)
                {
                    // A state field of "1" means on; anything else, including empty, shows the off
                    // caption. The caption is what the click handler reads to choose the next
                    // command.
                    if (datas[(int)dataIndex.LD1_state] == "1")
                    {
                        buttonOpenLD1.Content = "停止LD1";
                        buttonOpenLD1.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.YellowGreen);
                    }
                    else
                    {
                        buttonOpenLD1.Content = "启动LD1";
                        buttonOpenLD1.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                    }
                }

                if ((int)dataIndex.LD2_state < datas.Length - 1)
                {
                    if (datas[(int)dataIndex.LD2_state] == "1")
                    {
                        buttonOpenLD2.Content = "停止LD2";
                        buttonOpenLD2.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.YellowGreen);
                    }
                    else
                    {
                        buttonOpenLD2.Content = "启动LD2";
                        buttonOpenLD2.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                    }
                }

                if ((int)dataIndex.TEC1_state < datas.Length - 1)
                {
                    if (datas[(int)dataIndex.TEC1_state] == "1")
                    {
                        buttonOpenTEC1.Content = "停止TEC1";
                        buttonOpenTEC1.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.YellowGreen);
                    }
                    else
                    {
                        buttonOpenTEC1.Content = "启动TEC1";
                        buttonOpenTEC1.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                    }
                }

                if ((int)dataIndex.TEC2_state < datas.Length - 1)
                {
                    if (datas[(int)dataIndex.TEC2_state] == "1")
                    {
                        buttonOpenTEC2.Content = "停止TEC2";
                        buttonOpenTEC2.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.YellowGreen);
                    }
                    else
                    {
                        buttonOpenTEC2.Content = "启动TEC2";
                        buttonOpenTEC2.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                    }
                }

                // These two fields also update _startup and _pulse. The LD1H/T fill further down
                // uses them at once, and the group-box code at the top uses them on the next pass.
                if ((int)dataIndex.Startup_enable < datas.Length - 1)
                {
                    if (datas[(int)dataIndex.Startup_enable] == "1")
                    {
                        buttonOpenStartup.Content = "关闭自启动";
                        buttonOpenStartup.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.YellowGreen);

                        _startup = true;
                    }
                    else
                    {
                        buttonOpenStartup.Content = "打开自启动";
                        buttonOpenStartup.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);

                        _startup = false;
                    }
                }

                if ((int)dataIndex.Pulse_enable < datas.Length - 1)
                {
                    if (datas[(int)dataIndex.Pulse_enable] == "1")
                    {
                        buttonOpenPulse.Content = "禁用脉冲扫描";
                        buttonOpenPulse.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.YellowGreen);

                        _pulse = true;
                    }
                    else
                    {
                        buttonOpenPulse.Content = "打开脉冲扫描";
                        buttonOpenPulse.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);

                        _pulse = false;
                    }
                }

                if ((int)dataIndex.Pulse_SFR < datas.Length - 1)
                {
                    if (datas[(int)dataIndex.Pulse_SFR] == "1")
                    {
                        buttonSFR.Content = "关闭扫描失败重启";
                        buttonSFR.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.YellowGreen);
                    }
                    else
                    {
                        buttonSFR.Content = "打开扫描失败重启";
                        buttonSFR.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                    }
                }

                if ((int)dataIndex.Pulse_LLR < datas.Length - 1)
                {
                    if (datas[(int)dataIndex.Pulse_LLR] == "1")
                    {
                        buttonLLR.Content = "关闭失锁重启";
                        buttonLLR.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.YellowGreen);
                    }
                    else
                    {
                        buttonLLR.Content = "打开失锁重启";
                        buttonLLR.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                    }
                }

                // Readings are shown as received with a unit appended; no number parsing or range
                // check is done.
                if ((int)dataIndex.LD1_current < datas.Length - 1)
                {
                    labelLD1Current.Content = datas[(int)dataIndex.LD1_current] + "A";
                }

                if ((int)dataIndex.LD2_current < datas.Length - 1)
                {
                    labelLD2Current.Content = datas[(int)dataIndex.LD2_current] + "A";
                }

                if ((int)dataIndex.LD1_temperature < datas.Length - 1)
                {
                    labelLD1Temperature.Content = datas[(int)dataIndex.LD1_temperature] + "℃";
                }

                if ((int)dataIndex.LD2_temperature < datas.Length - 1)
                {
                    labelLD2Temperature.Content = datas[(int)dataIndex.LD2_temperature] + "℃";
                }

                if ((int)dataIndex.LD1_currentLimit < datas.Length - 1)
                {
                    // Writing the unit into editable boxes means the matching Max/Set handlers
                    // send the text with this "A" attached unless the user removes it.
                    textBoxLD1CurrentMax.Text = datas[(int)dataIndex.LD1_currentLimit] + "A";
                }

                if ((int)dataIndex.LD1_currentSet < datas.Length - 1)
                {
                    textBoxLD1CurrentSet.Text = datas[(int)dataIndex.LD1_currentSet] + "A";
                }

                if ((int)dataIndex.LD2_currentLimit < datas.Length - 1)
                {
                    textBoxLD2CurrentMax.Text = datas[(int)dataIndex.LD2_currentLimit] + "A";
                }

                if ((int)dataIndex.LD2_currentSet < datas.Length - 1)
                {
                    textBoxLD2CurrentSet.Text = datas[(int)dataIndex.LD2_currentSet] + "A";
                }

                if ((int)dataIndex.Frequency < datas.Length - 1)
                {
                    labelFrequency.Content = datas[(int)dataIndex.Frequency] + "MHz";
                }

                // textBoxLD1H and textBoxLD1T are shared. With pulse scan off they show
                // Startup_LD1H/T; with it on they show Pulse_LD1H/T further down. _pulse was just
                // updated from this reply, so the right pair is used at once. Startup_LD1L has no
                // such gate.
                if ((int)dataIndex.Startup_LD1H < datas.Length - 1 && _pulse == false)
                {
                    textBoxLD1H.Text = datas[(int)dataIndex.Startup_LD1H] + "A";
                }
                if ((int)dataIndex.Startup_LD1T < datas.Length - 1 && _pulse == false)
                {
                    textBoxLD1T.Text = datas[(int)dataIndex.Startup_LD1T] + "s";
                }
                if ((int)dataIndex.Startup_LD1L < datas.Length - 1)
                {
                    textBoxLD1L.Text = datas[(int)dataIndex.Startup_LD1L] + "A";
                }
                if ((int)dataIndex.Startup_LD2H < datas.Length - 1)
                {
                    textBoxLD2H.Text = datas[(int)dataIndex.Startup_LD2H] + "A";
                }
                if ((int)dataIndex.Startup_LD2T < datas.Length - 1)
                {
                    textBoxLD2T.Text = datas[(int)dataIndex.Startup_LD2T] + "s";
                }
                if ((int)dataIndex.Startup_LD2L < datas.Length - 1)
                {
                    textBoxLD2L.Text = datas[(int)dataIndex.Startup_LD2L] + "A";
                }

                if ((int)dataIndex.Pulse_FSH < datas.Length - 1)
                {
                    textBoxFSH.Text = datas[(int)dataIndex.Pulse_FSH] + "MHz";
                }
                if ((int)dataIndex.Pulse_FSL < datas.Length - 1)
                {
                    textBoxFSL.Text = datas[(int)dataIndex.Pulse_FSL] + "MHz";
                }

                // Pulse-mode counterpart of the Startup_LD1H/T fill above; only one of the two
                // pairs writes in a pass.
                if ((int)dataIndex.Pulse_LD1H < datas.Length - 1 && _pulse == true)
                {
                    textBoxLD1H.Text = datas[(int)dataIndex.Pulse_LD1H] + "A";
                }
                if ((int)dataIndex.Pulse_LD1T < datas.Length - 1 && _pulse == true)
                {
                    textBoxLD1T.Text = datas[(int)dataIndex.Pulse_LD1T] + "s";
                }

                if ((int)dataIndex.Pulse_CSH < datas.Length - 1)
                {
                    textBoxCSH.Text = datas[(int)dataIndex.Pulse_CSH] + "A";
                }
                if ((int)dataIndex.Pulse_CSL < datas.Length - 1)
                {
                    textBoxCSL.Text = datas[(int)dataIndex.Pulse_CSL] + "A";
                }
                if ((int)dataIndex.Pulse_CSp < datas.Length - 1)
                {
                    textBoxCSp.Text = datas[(int)dataIndex.Pulse_CSp] + "A";
                }
                if ((int)dataIndex.Pulse_CSpT < datas.Length - 1)
                {
                    textBoxCSpT.Text = datas[(int)dataIndex.Pulse_CSpT] + "s";
                }
                if ((int)dataIndex.Pulse_LLT < datas.Length - 1)
                {
                    textBoxLLT.Text = datas[(int)dataIndex.Pulse_LLT] + "s";
                }

                // Status text is shown raw, with no unit.
                if ((int)dataIndex.Pulse_state < datas.Length - 1)
                {
                    textBlockStatus.Text = datas[(int)dataIndex.Pulse_state];
                }

                if ((int)dataIndex.PD1 < datas.Length - 1)
                {
                    labelPD1Current.Content = datas[(int)dataIndex.PD1] + "mA";
                }

                if ((int)dataIndex.PD2 < datas.Length - 1)
                {
                    labelPD2Current.Content = datas[(int)dataIndex.PD2] + "mA";
                }

                if ((int)dataIndex.PDE < datas.Length - 1)
                {
                    textBlockPDE.Text = datas[(int)dataIndex.PDE] + "mA";
                }

                if ((int)dataIndex.Pulse_FUp < datas.Length - 1)
                {
                    textBoxFUp.Text = datas[(int)dataIndex.Pulse_FUp] + "A";
                }

                if ((int)dataIndex.Out_LD1_current < datas.Length - 1)
                {
                    textBoxOut1.Text = datas[(int)dataIndex.Out_LD1_current] + "A";
                }

                if ((int)dataIndex.Out_LD2_current < datas.Length - 1)
                {
                    textBoxOut2.Text = datas[(int)dataIndex.Out_LD2_current] + "A";
                }

                if ((int)dataIndex.Startup_LD12T < datas.Length - 1)
                {
                    textBoxLD12T.Text = datas[(int)dataIndex.Startup_LD12T] + "s";
                }

                // RunTime is in milliseconds, and the part under a second is dropped. Example:
                // "90061000" gives 90061 s, d = 1, temp = 3661, h = 1, m = 1, s = 1, shown as "1d
                // 01:01:01".
                if ((int)dataIndex.RunTime < datas.Length - 1)
                {
                    ulong d = 0;
                    ulong h = 0;
                    ulong m = 0;
                    ulong s = 0;
                    // An empty, non-numeric, negative or too-large field throws in
                    // Convert.ToUInt64 before any assignment. The catch then leaves every part at
                    // zero, and "0d 00:00:00" is still passed to SetRunTime.
                    try
                    {
                        UInt64 totalSeconds = (Convert.ToUInt64(datas[(int)dataIndex.RunTime]) / 1000);

                        d = totalSeconds / 86400;
                        UInt64 temp = totalSeconds % 86400;

                        h = temp / 3600;
                        m = temp % 3600 / 60;
                        s = temp % 3600 % 60;
                    }
                    catch
                    {

                    }

                    _parentWindow.serialPortWindow.SetRunTime(d.ToString() + "d " + h.ToString("D2") + ":" + m.ToString("D2") + ":" + s.ToString("D2"));
                }

                if ((int)dataIndex.PCB_Temperature < datas.Length - 1)
                {
                    // The PCB temperature is passed on as the raw field text.
                    _parentWindow.serialPortWindow.SetTemperature(datas[((int)dataIndex.PCB_Temperature)]);
                }

                // The header is reset to its base text on each reply before the tag is appended,
                // so repeated replies don't stack tags. An empty tag leaves the base text alone.
                if ((int)dataIndex.TAG < datas.Length - 1)
                {
                    groupBox2152.Header = "双路蝶形泵浦驱动器(2152)";

                    if (datas[((int)dataIndex.TAG)] != "")
                    {
                        groupBox2152.Header += " --->[";
                        groupBox2152.Header += datas[((int)dataIndex.TAG)];
                        groupBox2152.Header += "]<---";
                    }
                }

                if ((int)dataIndex.PCB_TemperatureAlarm < datas.Length - 1)
                {
                    // The warning fires on the 21st "1" reply counted since the last reset,
                    // whether or not those replies were consecutive.
                    if (datas[(int)dataIndex.PCB_TemperatureAlarm] == "1")
                    {
                        temperatureAlarmCnt++;
                        if (temperatureAlarmCnt > 20)
                        {
                            // _isBusy is set around the modal MessageBox, so timer ticks that run
                            // while it is open return without sending. The serial window's
                            // temperature colour stays red until a later reply reports something
                            // other than "1".
                            _isBusy = true;
                            _parentWindow.serialPortWindow.TemperatureColor = System.Windows.Media.Colors.Red;
                            MessageBox.Show("驱动板温度过高, 已关闭LD和TEC，请检查驱动板状态!");
                            _isBusy = false;
                            temperatureAlarmCnt = 0;
                        }
                    }
                    else
                    {
                        // Only a red colour is cleared; any other colour is left as it is.
                        if (_parentWindow.serialPortWindow.TemperatureColor == System.Windows.Media.Colors.Red)
                        {
                            _parentWindow.serialPortWindow.TemperatureColor = System.Windows.Media.Colors.Transparent;
                        }
                    }
                }

                if ((int)dataIndex.PHT < datas.Length - 1)
                {
                    textBoxPHT.Text = datas[(int)dataIndex.PHT] + "s";
                }
                // The PD threshold boxes get "mA" appended, which the PD button handlers strip
                // before sending.
                if ((int)dataIndex.PD0H < datas.Length - 1)
                {
                    textBoxPD0H.Text = datas[(int)dataIndex.PD0H] + "mA";
                }
                if ((int)dataIndex.PD0L < datas.Length - 1)
                {
                    textBoxPD0L.Text = datas[(int)dataIndex.PD0L] + "mA";
                }
                if ((int)dataIndex.PD1H < datas.Length - 1)
                {
                    textBoxPD1H.Text = datas[(int)dataIndex.PD1H] + "mA";
                }
                if ((int)dataIndex.PD1L < datas.Length - 1)
                {
                    textBoxPD1L.Text = datas[(int)dataIndex.PD1L] + "mA";
                }
                if ((int)dataIndex.PD2H < datas.Length - 1)
                {
                    textBoxPD2H.Text = datas[(int)dataIndex.PD2H] + "mA";
                }
                if ((int)dataIndex.PD2L < datas.Length - 1)
                {
                    textBoxPD2L.Text = datas[(int)dataIndex.PD2L] + "mA";
                }
            }

            // Reached by every call, parsed or not. It clears the pending command so the next tick
            // can query again, and it releases the serial window's busy flag.
            _cmd = "";

            _parentWindow.serialPortWindow.SetBusy(false);
        }

        /// <summary>
        /// Runs on each timer tick. It does nothing while the serial window is busy, debugging or
        /// sending, or while this page is busy. Otherwise it alternates. With no pending command
        /// and an open port, it sends the query and reports online. With a query still pending (no
        /// reply handled since the last tick) or a closed port, it drops the query and reports
        /// offline.
        /// </summary>
        private void timerQuery_Tick(object sender, EventArgs e)
        {
            try
            {
                if (_parentWindow.serialPortWindow.IsBusy == true || _parentWindow.serialPortWindow.IsDebug == true || _parentWindow.serialPortWindow.IsSend == true || _isBusy == true)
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
                // An exception stops polling until StartTimerQuery is called again, for example by
                // Page_Loaded or a text box losing focus; then the message is shown.
                StopTimerQuery();
                MessageBox.Show("[2152 timerQuery_Tick] " + ex.Message);
            }
        }

        /// <summary>
        /// Interval and handler are set once here. StopTimerQuery is posted, not run directly, so
        /// the timer stays off until Page_Loaded starts it.
        /// </summary>
        private void Init_Timer()
        {
            // 设置定时器触发的间隔为100毫秒
            timerQuery.Interval = TimeSpan.FromMilliseconds(100);
            timerQuery.Tick += new EventHandler(timerQuery_Tick);

            StopTimerQuery();
        }

        /// <summary>
        /// Posted through Dispatcher.BeginInvoke, so callers on any thread can use it. The
        /// IsEnabled check skips Start when the timer is already running.
        /// </summary>
        public void StartTimerQuery()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (timerQuery.IsEnabled == false)
                {
                    // 启动定时器
                    timerQuery.Start();
                }
            }));
        }

        public void StopTimerQuery()
        {
            // Posted the same way as StartTimerQuery; calls at the same dispatcher priority run in
            // the order posted, so Stop followed by Start leaves the timer running.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // 停止定时器
                timerQuery.Stop();
            }));
        }

        /// <summary>
        /// Send is used only for the poll query and SendCmd for every button command. Both forward
        /// to the serialPortWindow methods of the same names.
        /// </summary>
        private void Send(string cmd)
        {
            _parentWindow.serialPortWindow.Send(cmd);
        }

        private void SendCmd(string cmd)
        {
            _parentWindow.serialPortWindow.SendCmd(cmd);
        }

        /// <summary>
        /// Toggle handlers compare against the caption Communication last wrote: the start caption
        /// sends 1, and any other caption sends 0. Before the first parsed reply, the initial
        /// caption decides.
        /// </summary>
        private void buttonOpenLD1_Click(object sender, RoutedEventArgs e)
        {
            if (buttonOpenLD1.Content.ToString() == "启动LD1")
            {
                SendCmd("OUTPut:STATe:LD1 1");
            }
            else
            {
                SendCmd("OUTPut:STATe:LD1 0");
            }
        }

        private void buttonOpenTEC1_Click(object sender, RoutedEventArgs e)
        {
            if (buttonOpenTEC1.Content.ToString() == "启动TEC1")
            {
                SendCmd("OUTPut:STATe:TEC1 1");
            }
            else
            {
                SendCmd("OUTPut:STATe:TEC1 0");
            }
        }

        private void buttonOpenLD2_Click(object sender, RoutedEventArgs e)
        {
            if (buttonOpenLD2.Content.ToString() == "启动LD2")
            {
                SendCmd("OUTPut:STATe:LD2 1");
            }
            else
            {
                SendCmd("OUTPut:STATe:LD2 0");
            }
        }

        private void buttonOpenTEC2_Click(object sender, RoutedEventArgs e)
        {
            if (buttonOpenTEC2.Content.ToString() == "启动TEC2")
            {
                SendCmd("OUTPut:STATe:TEC2 1");
            }
            else
            {
                SendCmd("OUTPut:STATe:TEC2 0");
            }
        }

        /// <summary>
        /// Sends a restart command with no argument.
        /// </summary>
        private void buttonRestart_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("STARTup:RESTart");
        }

        /// <summary>
        /// Same caption-driven toggle as the LD/TEC buttons, applied to the startup enable.
        /// </summary>
        private void buttonOpenStartup_Click(object sender, RoutedEventArgs e)
        {
            if (buttonOpenStartup.Content.ToString() == "打开自启动")
            {
                SendCmd("STARTup:ENABle 1");
            }
            else
            {
                SendCmd("STARTup:ENABle 0");
            }
        }

        private void buttonReserved_Click(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Toggles the loss-lock restart flag, whose caption comes from the Pulse_LLR field.
        /// </summary>
        private void buttonLLR_Click(object sender, RoutedEventArgs e)
        {
            if (buttonLLR.Content.ToString() == "打开失锁重启")
            {
                SendCmd("STARTup:PULScan:LossLockREStart 1");
            }
            else
            {
                SendCmd("STARTup:PULScan:LossLockREStart 0");
            }
        }

        /// <summary>
        /// Toggles pulse scan. The new state reaches _pulse and the shared LD1 boxes only after the
        /// next parsed reply.
        /// </summary>
        private void buttonOpenPulse_Click(object sender, RoutedEventArgs e)
        {
            if (buttonOpenPulse.Content.ToString() == "打开脉冲扫描")
            {
                SendCmd("STARTup:PULScan:ENABle 1");
            }
            else
            {
                SendCmd("STARTup:PULScan:ENABle 0");
            }
        }

        /// <summary>
        /// Toggles scan-failure restart, which is read back from Pulse_SFR.
        /// </summary>
        private void buttonSFR_Click(object sender, RoutedEventArgs e)
        {
            if (buttonSFR.Content.ToString() == "打开扫描失败重启")
            {
                SendCmd("STARTup:PULScan:RESTart 1");
            }
            else
            {
                SendCmd("STARTup:PULScan:RESTart 0");
            }
        }

        /// <summary>
        /// Sends the box text unchanged, including any "A" that Communication appended.
        /// </summary>
        private void buttonLD1CurrentMax_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("LD1:LIMit:CURRent " + textBoxLD1CurrentMax.Text);
        }

        private void buttonLD1CurrentSet_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("LD1:CURRent " + textBoxLD1CurrentSet.Text);
        }

        private void buttonLD2CurrentMax_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("LD2:LIMit:CURRent " + textBoxLD2CurrentMax.Text);
        }

        private void buttonLD2CurrentSet_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("LD2:CURRent " + textBoxLD2CurrentSet.Text);
        }

        /// <summary>
        /// The caption "打开脉冲扫描" is shown when the last reply had pulse scan disabled. So this sends
        /// the startup command in that case and the pulse-scan command otherwise, matching which
        /// field Communication put in textBoxLD1H.
        /// </summary>
        private void buttonLD1H_Click(object sender, RoutedEventArgs e)
        {
            if (buttonOpenPulse.Content.ToString() == "打开脉冲扫描")
            {
                SendCmd("STARTup:LD1:HIGHcurrent " + textBoxLD1H.Text);
            }
            else
            {
                SendCmd("STARTup:PULScan:CURRent:HIGHcurrent " + textBoxLD1H.Text);
            }
        }

        private void buttonLD1L_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("STARTup:LD1:LOWcurrent " + textBoxLD1L.Text);
        }

        /// <summary>
        /// Same mode choice as buttonLD1H_Click. Replace removes every "s" in the text, not only a
        /// trailing unit.
        /// </summary>
        private void buttonLD1T_Click(object sender, RoutedEventArgs e)
        {
            if (buttonOpenPulse.Content.ToString() == "打开脉冲扫描")
            {
                SendCmd("STARTup:LD1:HOLDTime " + textBoxLD1T.Text.Replace("s", ""));
            }
            else
            {
                SendCmd("STARTup:PULScan:HOLDTime " + textBoxLD1T.Text.Replace("s", ""));
            }
        }
        /// <summary>
        /// Sends the value shown from Startup_LD12T, with "s" stripped as in the other time
        /// setters.
        /// </summary>
        private void buttonLD12T_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("STARTup:LD12T " + textBoxLD12T.Text.Replace("s", ""));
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
        /// Frequency limits are sent with any "MHz" suffix still in the text.
        /// </summary>
        private void buttonFSH_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("STARTup:PULScan:FREQuency:HIGHlimit " + textBoxFSH.Text);
        }

        private void buttonFSL_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("STARTup:PULScan:FREQuency:LOWlimit " + textBoxFSL.Text);
        }

        /// <summary>
        /// The CSH and CSL boxes show Pulse_CSH and Pulse_CSL, which are sent here under the
        /// LOWUPlimit and LOWLOWlimit commands.
        /// </summary>
        private void buttonCSH_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("STARTup:PULScan:CURRent:LOWUPlimit " + textBoxCSH.Text);
        }

        private void buttonCSL_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("STARTup:PULScan:CURRent:LOWLOWlimit " + textBoxCSL.Text);
        }

        private void buttonCSp_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("STARTup:PULScan:CURRent:STEPsize " + textBoxCSp.Text);
        }

        private void buttonCSpT_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("STARTup:PULScan:CURRent:STEPTime " + textBoxCSpT.Text.Replace("s", ""));
        }

        private void buttonLLT_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("STARTup:PULScan:SCANHOLDTime " + textBoxLLT.Text.Replace("s", ""));
        }

        private void buttonFUp_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("STARTup:PULScan:LD:CURRent:FINIshUp " + textBoxFUp.Text);
        }

        /// <summary>
        /// The Out boxes show Out_LD1_current and Out_LD2_current and are sent with their "A"
        /// intact.
        /// </summary>
        private void buttonOut1_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("EXTern:ENable:THreshold:LD1:Curr " + textBoxOut1.Text);
        }

        private void buttonOut2_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("EXTern:ENable:THreshold:LD2:Curr " + textBoxOut2.Text);
        }

        /// <summary>
        /// The PHT box holds a time, so "s" is stripped before sending.
        /// </summary>
        private void buttonPHT_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("STARTup:PULScan:PREHeattime " + textBoxPHT.Text.Replace("s", ""));
        }

        /// <summary>
        /// Focus handler for the text boxes. It marks the page busy and stops polling so a parsed
        /// reply cannot overwrite text being typed, then notes the edit in the serial window's info
        /// box.
        /// </summary>
        private void textBox_GotFocus(object sender, RoutedEventArgs e)
        {
            _isBusy = true;

            StopTimerQuery();

            _parentWindow.serialPortWindow.textBoxInfo.AppendText("Setting...\r\n");
        }

        /// <summary>
        /// Clears the busy flag, then blocks the UI thread for 100 ms (one timer interval) before
        /// posting a Start. Polling then resumes, and the boxes are refreshed from the next parsed
        /// reply.
        /// </summary>
        private void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            _isBusy = false;

            Thread.Sleep(100);

            StartTimerQuery();
        }

        /// <summary>
        /// Polling begins only once the page is loaded.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            StartTimerQuery();
        }

        /// <summary>
        /// PD thresholds strip "mA", the unit Communication appends to these boxes, before sending.
        /// </summary>
        private void buttonPD0H_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("THreshold:PD0H:CURRent " + textBoxPD0H.Text.Replace("mA", ""));
        }

        private void buttonPD0L_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("THreshold:PD0L:CURRent " + textBoxPD0L.Text.Replace("mA", ""));
        }

        private void buttonPD1H_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("THreshold:PD1H:CURRent " + textBoxPD1H.Text.Replace("mA", ""));
        }

        private void buttonPD1L_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("THreshold:PD1L:CURRent " + textBoxPD1L.Text.Replace("mA", ""));
        }

        private void buttonPD2H_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("THreshold:PD2H:CURRent " + textBoxPD2H.Text.Replace("mA", ""));
        }

        private void buttonPD2L_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("THreshold:PD2L:CURRent " + textBoxPD2L.Text.Replace("mA", ""));
        }

        /// <summary>
        /// Stops polling when the page is unloaded. Page_Loaded restarts it if the page is shown
        /// again.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            StopTimerQuery();
        }
    }
}
