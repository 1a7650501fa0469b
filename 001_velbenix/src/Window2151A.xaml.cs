/*
 * Runs a control page for a single-channel laser-diode driver over a serial link owned by the
 * parent window. A 100 ms dispatcher timer sends a "Query:All?" poll whenever the serial window is
 * idle, and Communication splits the comma-separated reply into labels, text boxes and toggle
 * captions. The field _cmd ties the two together: the tick sets it before sending, Communication
 * parses only while it holds the poll and clears it afterwards, and a tick that finds it still set
 * marks the device offline. Click handlers build command strings from the text boxes and captions,
 * and focusing a text box pauses polling so replies do not overwrite typing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace velbenix
{
    /// <summary>
    /// Window2151A.xaml 的交互逻辑
    /// </summary>
    public partial class Window2151A : Page, InterfaceCommunication
    {
        /// <summary>
        /// Position of each field in the split poll reply; each member's value is used directly as
        /// an array index, so inserting or reordering members shifts every later index and must
        /// keep matching the device's field order. Index 0 (head) is never read.
        /// </summary>
        private enum dataIndex
        {
            head = 0,                   //0
            LD1_current,                //1
            LD1_temperature,            //2
            LD1_currentLimit,           //3
            LD1_currentSet,             //4
            LD1_state,                  //5
            Frequency,                  //6

            Startup_enable,             //7
            Pulse_enable,               //8
            Pulse_SFR,                  //9

            Startup_LD1H,               //10
            Startup_LD1L,               //11
            Startup_LD1T,               //12

            Pulse_FSH,                  //13
            Pulse_FSL,                  //14

            Pulse_CSH,                  //15
            Pulse_CSL,                  //16
            Pulse_CSp,                  //17
            Pulse_CSpT,                 //18
            Pulse_LLT,                  //19

            Pulse_LD1H,                 //20
            Pulse_LD1T,                 //21

            Pulse_state,                //22

            PD1,                        //23
            PDE,                        //24

            Pulse_LLR,                  //25

            RunTime,                     //26
            Pulse_FUp,                   //27

            Out_LD1_current,             //28

            Product,                     //29

            NTC_beta,                    //30
            NTC_R0,                      //31
            NTC_t0,                      //32
            NTC_target,                  //33
            TAG,                         //34

            PCB_Temperature,             //35
            PCB_TemperatureAlarm,        //36

            PHT,                        //37
            PD0H,                       //38
            PD0L,                       //39
            PD1H,                       //40
            PD1L,                        //41

            end
        }

        /// <summary>
        /// Holds the poll awaiting a reply, or empty when none is outstanding; the timer sends a
        /// new poll only when it is empty, and Communication parses only when it equals
        /// "Query:All?".
        /// </summary>
        private string _cmd = "";
        /// <summary>
        /// Set while a text box has focus or the temperature message box is open; it makes every
        /// timer tick return without polling.
        /// </summary>
        private bool _isBusy = false;

        private MainWindow _parentWindow;
        /// <summary>
        /// DispatcherTimer raises Tick on this page's dispatcher thread, so the handler can touch
        /// controls and the serial window directly.
        /// </summary>
        private DispatcherTimer timerQuery = new DispatcherTimer();

        /// <summary>
        /// Mirror the auto-start and pulse-scan enable fields of the latest reply; they decide
        /// which group boxes are enabled and which reply fields fill the shared LD1H/LD1T boxes.
        /// </summary>
        private bool _startup = false;
        private bool _pulse = false;

        private int temperatureAlarmCnt = 0;  // 异常高温Alarm计数，大于20次，进行警报

        public Window2151A(MainWindow parent)
        {
            InitializeComponent();

            _parentWindow = parent;

            // The timer is configured here but left stopped; polling begins only when Page_Loaded
            // calls StartTimerQuery.
            Init_Timer();
        }

        /// <summary>
        /// Receives each reply from the serial window, and only the data string is used. A poll
        /// reply containing both "QueryAll" and "END" is parsed, then _cmd is cleared and the
        /// serial window's busy flag dropped. A reply missing either marker drops the busy flag but
        /// keeps _cmd set, so the next free tick marks the device offline and clears it, and the
        /// tick after that polls again.
        /// </summary>
        public void Communication(string cmd, string data, string currentProduct, List<byte> input)
        {
            // The group boxes are enabled from _startup and _pulse before this reply updates them,
            // so they follow the previous reply and lag one poll behind a change; the pulse group
            // stays disabled unless auto-start is on as well.
            if (_cmd == "Query:All?")
            {
                //更新启动相关配置
                if (_startup == true)
                {
                    this.groupStartup.IsEnabled = true;

                    if (_pulse == true)
                    {
                        this.groupPulse.IsEnabled = true;
                    }
                    else
                    {
                        this.groupPulse.IsEnabled = false;
                    }
                }
                else
                {
                    this.groupStartup.IsEnabled = false;
                    this.groupPulse.IsEnabled = false;
                }


                if (data.Contains("QueryAll") == true && data.Contains("END") == true)
                {
                    string[] dataBuff = data.Split(',');
                    // Every field uses this guard: an index is read only if it is below Length -
                    // 1, so the last split element is never taken as a value and a short reply
                    // leaves later controls unchanged. For example, a reply that splits into 10
                    // parts fills indices 1 to 8 only.
                    if ((int)dataIndex.LD1_state < (dataBuff.Length - 1))
                    {
                        // Each toggle compares its field with the exact string "1"; anything else,
                        // such as "1.0" or an empty field, shows the off state. The captions set
                        // here are what the click handlers read to decide which command to send.
                        if (dataBuff[(int)dataIndex.LD1_state] == "1")
                        {
                            this.buttonOpenLD1.Content = "停止LD";
                            this.buttonOpenLD1.Background = new SolidColorBrush(Colors.YellowGreen);
                        }
                        else
                        {
                            this.buttonOpenLD1.Content = "启动LD";
                            this.buttonOpenLD1.Background = new SolidColorBrush(Colors.White);
                        }
                    }

                    if ((int)dataIndex.Startup_enable < (dataBuff.Length - 1))
                    {
                        if (dataBuff[(int)dataIndex.Startup_enable] == "1")
                        {
                            this.buttonOpenStartup.Content = "关闭自启动";
                            this.buttonOpenStartup.Background = new SolidColorBrush(Colors.YellowGreen);
                            _startup = true;
                        }
                        else
                        {
                            this.buttonOpenStartup.Content = "打开自启动";
                            this.buttonOpenStartup.Background = new SolidColorBrush(Colors.White);
                            _startup = false;
                        }
                    }

                    if ((int)dataIndex.Pulse_enable < (dataBuff.Length - 1))
                    {
                        if (dataBuff[(int)dataIndex.Pulse_enable] == "1")
                        {
                            this.buttonOpenPulse.Content = "关闭脉冲扫描";
                            this.buttonOpenPulse.Background = new SolidColorBrush(Colors.YellowGreen);
                            // _pulse changes here, before fields 10, 12, 20 and 21 are read
                            // further down in the same call, so those boxes follow this reply's
                            // pulse flag even though the group enabling above used the old one.
                            _pulse = true;
                        }
                        else
                        {
                            this.buttonOpenPulse.Content = "打开脉冲扫描";
                            this.buttonOpenPulse.Background = new SolidColorBrush(Colors.White);
                            _pulse = false;
                        }
                    }

                    if ((int)dataIndex.Pulse_SFR < (dataBuff.Length - 1))
                    {
                        if (dataBuff[(int)dataIndex.Pulse_SFR] == "1")
                        {
                            this.buttonSFR.Content = "关闭扫描失败重启";
                            this.buttonSFR.Background = new SolidColorBrush(Colors.YellowGreen);
                        }
                        else
                        {
                            this.buttonSFR.Content = "打开扫描失败重启";
                            this.buttonSFR.Background = new SolidColorBrush(Colors.White);
                        }
                    }

                    if ((int)dataIndex.Pulse_LLR < (dataBuff.Length - 1))
                    {
                        if (dataBuff[(int)dataIndex.Pulse_LLR] == "1")
                        {
                            this.buttonLLR.Content = "关闭失锁重启";
                            this.buttonLLR.Background = new SolidColorBrush(Colors.YellowGreen);
                        }
                        else
                        {
                            this.buttonLLR.Content = "打开失锁重启";
                            this.buttonLLR.Background = new SolidColorBrush(Colors.White);
                        }
                    }



                    if ((int)dataIndex.LD1_current < (dataBuff.Length - 1))
                    {
                        // Fields are shown as received, with a unit appended; only R0 and RunTime
                        // are parsed as numbers.
                        this.labelLD1Current.Content = dataBuff[(int)dataIndex.LD1_current] + "A";
                    }

                    if ((int)dataIndex.LD1_temperature < (dataBuff.Length - 1))
                    {
                        this.labelLD1Temperature.Content = dataBuff[(int)dataIndex.LD1_temperature] + "℃";
                    }

                    if ((int)dataIndex.LD1_currentLimit < (dataBuff.Length - 1))
                    {
                        this.textBoxLD1CurrentMax.Text = dataBuff[(int)dataIndex.LD1_currentLimit] + "A";
                    }

                    if ((int)dataIndex.LD1_currentSet < (dataBuff.Length - 1))
                    {
                        this.textBoxLD1CurrentSet.Text = dataBuff[(int)dataIndex.LD1_currentSet] + "A";
                    }

                    if ((int)dataIndex.Frequency < (dataBuff.Length - 1))
                    {
                        this.labelFrequency.Content = dataBuff[(int)dataIndex.Frequency] + "MHz";
                    }
                    // textBoxLD1H and textBoxLD1T are shared. With pulse scan off they show the
                    // startup values (fields 10 and 12), and with it on they show the pulse values
                    // (fields 20 and 21), matching the command that buttonLD1H_Click and
                    // buttonLD1T_Click choose.
                    if ((int)dataIndex.Startup_LD1H < (dataBuff.Length - 1) && _pulse == false)
                    {
                        this.textBoxLD1H.Text = dataBuff[(int)dataIndex.Startup_LD1H] + "A";
                    }
                    if ((int)dataIndex.Startup_LD1T < (dataBuff.Length - 1) && _pulse == false)
                    {
                        this.textBoxLD1T.Text = dataBuff[(int)dataIndex.Startup_LD1T] + "s";
                    }
                    if ((int)dataIndex.Startup_LD1L < (dataBuff.Length - 1))
                    {
                        this.textBoxLD1L.Text = dataBuff[(int)dataIndex.Startup_LD1L] + "A";
                    }

                    if ((int)dataIndex.Pulse_FSH < (dataBuff.Length - 1))
                    {
                        this.textBoxFSH.Text = dataBuff[(int)dataIndex.Pulse_FSH] + "MHz";
                    }
                    if ((int)dataIndex.Pulse_FSL < (dataBuff.Length - 1))
                    {
                        this.textBoxFSL.Text = dataBuff[(int)dataIndex.Pulse_FSL] + "MHz";
                    }
                    if ((int)dataIndex.Pulse_LD1H < (dataBuff.Length - 1) && _pulse == true)
                    {
                        this.textBoxLD1H.Text = dataBuff[(int)dataIndex.Pulse_LD1H] + "A";
                    }
                    if ((int)dataIndex.Pulse_LD1T < (dataBuff.Length - 1) && _pulse == true)
                    {
                        this.textBoxLD1T.Text = dataBuff[(int)dataIndex.Pulse_LD1T] + "s";
                    }
                    if ((int)dataIndex.Pulse_CSH < (dataBuff.Length - 1))
                    {
                        this.textBoxCSH.Text = dataBuff[(int)dataIndex.Pulse_CSH] + "A";
                    }
                    if ((int)dataIndex.Pulse_CSL < (dataBuff.Length - 1))
                    {
                        this.textBoxCSL.Text = dataBuff[(int)dataIndex.Pulse_CSL] + "A";
                    }
                    if ((int)dataIndex.Pulse_CSp < (dataBuff.Length - 1))
                    {
                        this.textBoxCSp.Text = dataBuff[(int)dataIndex.Pulse_CSp] + "A";
                    }
                    if ((int)dataIndex.Pulse_CSpT < (dataBuff.Length - 1))
                    {
                        this.textBoxCSpT.Text = dataBuff[(int)dataIndex.Pulse_CSpT] + "s";
                    }
                    if ((int)dataIndex.Pulse_LLT < (dataBuff.Length - 1))
                    {
                        this.textBoxLLT.Text = dataBuff[(int)dataIndex.Pulse_LLT] + "s";
                    }
                    if ((int)dataIndex.Pulse_state < (dataBuff.Length - 1))
                    {
                        // The pulse state is shown as raw text with no unit.
                        this.textBlockStatus.Text = dataBuff[(int)dataIndex.Pulse_state];
                    }
                    if ((int)dataIndex.PD1 < (dataBuff.Length - 1))
                    {
                        this.labelPD1Current.Content = dataBuff[(int)dataIndex.PD1] + "mA";
                    }
                    if ((int)dataIndex.PDE < (dataBuff.Length - 1))
                    {
                        this.textBlockPDE.Text = dataBuff[(int)dataIndex.PDE] + "mA";
                    }
                    if ((int)dataIndex.Pulse_FUp < (dataBuff.Length - 1))
                    {
                        this.textBoxFUp.Text = dataBuff[(int)dataIndex.Pulse_FUp] + "A";
                    }
                    if ((int)dataIndex.Out_LD1_current < (dataBuff.Length - 1))
                    {
                        this.textBoxOut1.Text = dataBuff[(int)dataIndex.Out_LD1_current] + "A";
                    }

                    if ((int)dataIndex.NTC_beta < (dataBuff.Length - 1))
                    {
                        this.textBoxBeta.Text = dataBuff[(int)dataIndex.NTC_beta];
                    }
                    if ((int)dataIndex.NTC_R0 < (dataBuff.Length - 1))
                    {
                        // R0 must parse as a whole number; above 1000 it is shown in thousands
                        // with a "k" suffix, so 10000 becomes "10k" and 4700 becomes "4.7k", while
                        // exactly 1000 stays "1000". A non-integer field throws, the exception is
                        // ignored, and the box keeps its old text.
                        double r0 = 0;
                        try
                        {
                            r0 = Convert.ToInt32(dataBuff[(int)dataIndex.NTC_R0]);
                            if(r0 > 1000)
                            {
                                r0 /= 1000;
                                this.textBoxR0.Text = r0.ToString() + "k";
                            }
                            else
                            {
                                this.textBoxR0.Text = r0.ToString();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if ((int)dataIndex.NTC_t0 < (dataBuff.Length - 1))
                    {
                        this.textBoxt0.Text = dataBuff[(int)dataIndex.NTC_t0] + "℃";
                    }

                    if ((int)dataIndex.NTC_target < (dataBuff.Length - 1))
                    {
                        this.textBoxTemperatureSet.Text = dataBuff[(int)dataIndex.NTC_target] + "℃";
                    }

                    if ((int)dataIndex.RunTime < (dataBuff.Length - 1))
                    {
                        // RunTime arrives in milliseconds and integer division drops the
                        // sub-second part; 90061000 ms gives 90061 s, which is 1 day plus 3661 s
                        // and is shown as "1d 01:01:01". If the field does not parse, every part
                        // stays 0 and "0d 00:00:00" is still sent, because the call is outside the
                        // try.
                        UInt64 seconds = 0, day = 0, hour = 0, minutes = 0, second = 0;
                        try
                        {
                            seconds = Convert.ToUInt64(dataBuff[(int)dataIndex.RunTime]) / 1000;
                            day = seconds / (24 * 3600);
                            UInt64 time = seconds % (24 * 3600);
                            hour = time / 3600;
                            minutes = (time % 3600) / 60;
                            second = (time % 3600) % 60;
                        }
                        catch (Exception)
                        {
                        }
                        _parentWindow.serialPortWindow.SetRunTime(day.ToString() + "d " + hour.ToString("D2") + ":" + minutes.ToString("D2") + ":" + second.ToString("D2"));
                    }

                    if (((int)dataIndex.PCB_Temperature) < (dataBuff.Length - 1))
                    {
                        // The PCB temperature string is passed on unchanged, without a unit or
                        // parsing.
                        _parentWindow.serialPortWindow.SetTemperature(dataBuff[(int)dataIndex.PCB_Temperature]);
                    }

                    if (((int)dataIndex.TAG) < (dataBuff.Length - 1))
                    {
                        // The header is reset on every reply and then extended only for a
                        // non-empty TAG, so clearing the tag on the device removes the suffix at
                        // the next poll.
                        groupBox2151A.Header = "单路蝶形泵浦驱动器(2151A)";
                        if (dataBuff[(int)dataIndex.TAG] != "")
                        {
                            groupBox2151A.Header += " --->[";
                            groupBox2151A.Header += dataBuff[(int)dataIndex.TAG];
                            groupBox2151A.Header += "]<---";
                        }
                    }
                    if (((int)dataIndex.PCB_TemperatureAlarm) < (dataBuff.Length - 1))
                    {
                        // The counter is not reset when a reply shows no alarm, so it counts alarm
                        // replies in total since the last warning rather than in a row; the 21st
                        // counted alarm shows the message and restarts the count at zero.
                        if (dataBuff[(int)dataIndex.PCB_TemperatureAlarm] == "1")
                        {
                            temperatureAlarmCnt++;
                            if (temperatureAlarmCnt > 20)
                            {
                                // MessageBox.Show blocks this method until it is dismissed;
                                // _isBusy stays true meanwhile, so any timer tick that runs while
                                // the box is open returns without polling.
                                _isBusy = true;
                                _parentWindow.serialPortWindow.TemperatureColor = Colors.Red;
                                MessageBox.Show("驱动板温度过高, 已关闭LD和TEC，请检查驱动板状态!");
                                _isBusy = false;
                                temperatureAlarmCnt = 0;
                            }
                        }
                        else
                        {
                            // A reply without an alarm only removes the red that this page set;
                            // any other colour is left as it is.
                            if (_parentWindow.serialPortWindow.TemperatureColor == Colors.Red)
                            {
                                _parentWindow.serialPortWindow.TemperatureColor = Colors.Transparent;
                            }
                            
                        }
                    }

                    if ((int)dataIndex.PHT < (dataBuff.Length - 1))
                    {
                        this.textBoxPHT.Text = dataBuff[(int)dataIndex.PHT] + "s";
                    }
                    if ((int)dataIndex.PD0H < (dataBuff.Length - 1))
                    {
                        this.textBoxPD0H.Text = dataBuff[(int)dataIndex.PD0H] + "mA";
                    }
                    if ((int)dataIndex.PD0L < (dataBuff.Length - 1))
                    {
                        this.textBoxPD0L.Text = dataBuff[(int)dataIndex.PD0L] + "mA";
                    }
                    if ((int)dataIndex.PD1H < (dataBuff.Length - 1))
                    {
                        this.textBoxPD1H.Text = dataBuff[(int)dataIndex.PD1H] + "mA";
                    }
                    if ((int)dataIndex.PD1L < (dataBuff.Length - 1))
                    {
                        this.textBoxPD1L.Text = dataBuff[(int)dataIndex.PD1L] + "mA";
                    }

                }
                else
                {
                    _parentWindow.serialPortWindow.SetBusy(false);
                    return;
                }
            }

            // Reached after a parsed poll reply and for any call while no poll is outstanding;
            // clearing _cmd lets the next tick send a new poll.
            _cmd = "";
            _parentWindow.serialPortWindow.SetBusy(false);
        }

        /// <summary>
        /// Sends at most one poll per tick, and only when the serial window is not busy, in debug
        /// mode or sending, and no local edit or alarm box is in progress. If a poll is still
        /// outstanding or the port is closed, the tick marks the device offline and clears _cmd
        /// instead. With the port open and no replies, ticks therefore alternate between sending a
        /// poll and marking the device offline.
        /// </summary>
        private void timerQuery_Tick(object sender, EventArgs e)
        {
            try
            {
                if (_parentWindow.serialPortWindow.IsBusy == true || _parentWindow.serialPortWindow.IsDebug == true || _parentWindow.serialPortWindow.IsSend == true || _isBusy == true)
                {
                    return;
                }
                else
                {
                    if (_cmd == "" && _parentWindow.serialPortWindow.GetIsOpen() == true)
                    {
                        _cmd = "Query:All?";
                        Send(_cmd);
                        // Online is reported as soon as the poll is sent, before any reply
                        // arrives; a missing reply is detected only on a later tick.
                        _parentWindow.serialPortWindow.SetOnline(true);
                    }
                    else
                    {
                        _cmd = "";
                        _parentWindow.serialPortWindow.SetOnline(false);
                    }
                }
            }catch(Exception ex)
            {
                // Any exception stops polling altogether until StartTimerQuery is called again,
                // for example when a text box loses focus or the page loads again.
                this.StopTimerQuery();
                MessageBox.Show("[2151A timerQuery_Tick] " + ex.Message);
            }
        }

        private void Init_Timer()
        {
            // 100 ms is the interval between checks, not between polls, because busy ticks return
            // early and offline ticks send nothing.
            timerQuery.Interval = TimeSpan.FromMilliseconds(100);
            timerQuery.Tick += timerQuery_Tick;
            StopTimerQuery();
        }

        public void StartTimerQuery()
        {
            // The start is queued through BeginInvoke, so it runs later on the UI thread and can
            // be requested from any thread; the IsEnabled check makes repeated requests do nothing
            // while the timer runs.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (timerQuery.IsEnabled == false)
                {
                    timerQuery.Start();
                }
            }));
        }

        public void StopTimerQuery()
        {
            // The stop is also queued, so a stop and a start requested close together take effect
            // in the order they were queued.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                timerQuery.Stop();
            }));
        }


        /// <summary>
        /// Send is used only for the periodic poll and SendCmd for every setting command; both
        /// forward to the serial window.
        /// </summary>
        private void Send(string cmd)
        {
            _parentWindow.serialPortWindow.Send(cmd);
        }

        private void SendCmd(string cmd)
        {
            _parentWindow.serialPortWindow.SendCmd(cmd);
        }

        private void buttonOpenLD1_Click(object sender, RoutedEventArgs e)
        {
            // The caption was last written by Communication, so a click requests the opposite of
            // the state in the latest reply: caption "启动LD" (LD reported off) sends state 1.
            if(this.buttonOpenLD1.Content.ToString() == "启动LD")
            {
                SendCmd("OUTPut:STATe:LD 1");
            }
            else
            {
                SendCmd("OUTPut:STATe:LD 0");
            }
        }

        private void buttonRestart_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("STARTup:RESTart");
        }

        private void buttonOpenStartup_Click(object sender, RoutedEventArgs e)
        {
            if (this.buttonOpenStartup.Content.ToString() == "打开自启动")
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

        private void buttonLLR_Click(object sender, RoutedEventArgs e)
        {
            if (this.buttonLLR.Content.ToString() == "打开失锁重启")
            {
                SendCmd("STARTup:PULScan:LossLockREStart 1");
            }
            else
            {
                SendCmd("STARTup:PULScan:LossLockREStart 0");
            }
        }

        private void buttonOpenPulse_Click(object sender, RoutedEventArgs e)
        {
            if (this.buttonOpenPulse.Content.ToString() == "打开脉冲扫描")
            {
                SendCmd("STARTup:PULScan:ENABle 1");
            }
            else
            {
                SendCmd("STARTup:PULScan:ENABle 0");
            }
        }

        private void buttonSFR_Click(object sender, RoutedEventArgs e)
        {
            if (this.buttonSFR.Content.ToString() == "打开扫描失败重启")
            {
                SendCmd("STARTup:PULScan:RESTart 1");
            }
            else
            {
                SendCmd("STARTup:PULScan:RESTart 0");
            }
        }

        private void buttonLD1CurrentMax_Click(object sender, RoutedEventArgs e)
        {
            // The box text is appended unchanged, so the "A" suffix that Communication writes
            // becomes part of the argument unless the user removed it.
            SendCmd("LD:LIMit:CURRent " + textBoxLD1CurrentMax.Text);
        }

        private void buttonLD1CurrentSet_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("LD:CURRent " + textBoxLD1CurrentSet.Text);
        }

        private void buttonLD1H_Click(object sender, RoutedEventArgs e)
        {
            // Pulse mode is read from the pulse button caption rather than _pulse. Both come from
            // the same reply field, so the command matches whichever value set Communication put
            // in the shared box.
            if (this.buttonOpenPulse.Content.ToString() == "打开脉冲扫描")
            {
                SendCmd("STARTup:LD:HIGHcurrent " + textBoxLD1H.Text);
            }
            else
            {
                SendCmd("STARTup:PULScan:CURRent:HIGHcurrent " + textBoxLD1H.Text);
            }
        }

        private void buttonLD1L_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("STARTup:LD:LOWcurrent " + textBoxLD1L.Text);
        }
        private void buttonLD1T_Click(object sender, RoutedEventArgs e)
        {
            if (this.buttonOpenPulse.Content.ToString() == "打开脉冲扫描")
            {
                // The "s" suffix that Communication adds is removed before sending; Replace
                // removes every "s" in the text, not only a trailing one.
                SendCmd("STARTup:LD:HOLDTime " + textBoxLD1T.Text.Replace("s", ""));
            }
            else
            {
                SendCmd("STARTup:PULScan:HOLDTime " + textBoxLD1T.Text.Replace("s", ""));
            }
        }

        private void buttonFSH_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("STARTup:PULScan:FREQuency:HIGHlimit " + textBoxFSH.Text);
        }

        private void buttonFSL_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("STARTup:PULScan:FREQuency:LOWlimit " + textBoxFSL.Text);
        }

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

        private void buttonOut1_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("EXTern:ENable:THreshold:LD1:Curr " + textBoxOut1.Text);
        }

        private void buttonTemperatureSet_Click(object sender, RoutedEventArgs e)
        {
            // The ℃ suffix shown by Communication is removed so that only the number is sent.
            SendCmd("TEC:TempSet " + textBoxTemperatureSet.Text.Replace("℃", ""));
        }

        private void buttonBeta_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("TEC:NTC:Beta " + textBoxBeta.Text);
        }

        private void buttont0_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("TEC:NTC:T0 " + textBoxt0.Text.Replace("℃", ""));
        }

        private void buttonR0_Click(object sender, RoutedEventArgs e)
        {
            // This reverses the display scaling, turning "10k" back into 10000 and "4.7k" into 4700.
            SendCmd(Window2151_M.NtcR0Command(textBoxR0.Text));
        }

        private void buttonPHT_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("STARTup:PULScan:PREHeattime " + textBoxPHT.Text.Replace("s", ""));
        }

        private void textBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Pausing while a box has focus keeps each poll reply from rewriting the box being
            // edited, since Communication sets the Text of every setting box. _isBusy also blocks
            // any tick that runs before the queued stop takes effect.
            _isBusy = true;
            StopTimerQuery();
            _parentWindow.serialPortWindow.textBoxInfo.AppendText("Setting...\r\n");
        }

        private void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            _isBusy = false;
            // Thread.Sleep blocks the UI thread for 100 ms before the restart is queued.
            System.Threading.Thread.Sleep(100);
            StartTimerQuery();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Polling runs only between Page_Loaded and Page_Unloaded, so this page does not poll
            // while it is unloaded.
            StartTimerQuery();
        }

        private void buttonPD0H_Click(object sender, RoutedEventArgs e)
        {
            // The "mA" suffix shown by Communication is removed before the threshold is sent; the
            // other three PD threshold handlers below do the same.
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

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            StopTimerQuery();
        }
    }
}
