/*
 * Polls a motorized stage driver over the parent window's serial link, mirrors its state on the
 * page, and sends setting and motion commands from buttons. A 100 ms dispatcher timer sends a
 * query when none is pending and the port is open. If no reply has reset the pending command by
 * the next tick, that tick clears it and marks the link offline. Communication parses the
 * comma-separated reply by field position, updates controls and the parent's status, then clears
 * the pending command and the parent's busy flag. Polling runs from page load to unload and pauses
 * while a text box has focus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace velbenix
{
    /// <summary>
    /// Window8001A.xaml 的交互逻辑
    /// </summary>
    public partial class Window8001A : Page, InterfaceCommunication
    {
        DispatcherTimer timerQuery = new DispatcherTimer();
        /// <summary>
        /// Holds the pending query, and empty means none is outstanding. It is set by a tick and
        /// cleared by the next tick or by a handled reply.
        /// </summary>
        String _cmd = "";
        MainWindow _parentWindow;
        /// <summary>
        /// Page-level pause flag checked by each tick. It is set while a text box is being edited
        /// or while the temperature alarm box is open.
        /// </summary>
        bool _isBusy = false;
        /// <summary>
        /// Counts replies that report the board temperature alarm. A normal reply does not reset
        /// it; only showing the alarm does.
        /// </summary>
        int temperatureAlarmCnt = 0;
        /// <summary>
        /// Each member's numeric value is its field position in the split reply. For example, TAG
        /// is 22 and end is 23, so a complete reply splits into 24 fields.
        /// </summary>
        enum dataIndex
        {
            head,
            Sensor_R,
            Sensor_O,
            Sensor_F,
            PCB_Temperature,
            Step,
            Distance,
            Enable,
            PCB_TemperatureAlarm,
            StrokeDetectStatus,
            SAD, SL,
            SPDA,
            SPDM,
            Limit,
            TOG_DIR,
            PCB_T_PROT,
            Stroke,
            Delay,
            Current,
            RunTime,
            Product,
            TAG,
            end
        };

        public Window8001A(MainWindow parent)
        {
            InitializeComponent();
            _parentWindow = parent;
            Init_Timer();
        }

        private void Send(String cmd)
        {
            _parentWindow.serialPortWindow.Send(cmd);
        }

        private void SendCmd(String cmd)
        {
            _parentWindow.serialPortWindow.SendCmd(cmd);
        }

        private void Init_Timer()
        {
            timerQuery.Interval = TimeSpan.FromMilliseconds(100);
            timerQuery.Tick += new EventHandler(timerQuery_Tick);
            // The timer has not been started at this point, so polling begins only when
            // Page_Loaded calls StartTimerQuery.
            StopTimerQuery();
        }

        public void StartTimerQuery()
        {
            // Queued on the page's dispatcher so callers on any thread can use it, and it only
            // starts a timer that is stopped.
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
            Dispatcher.BeginInvoke(new Action(() =>
            {
                timerQuery.Stop();
            }));
        }

        private void timerQuery_Tick(object sender, EventArgs e)
        {
            try
            {
                // Skips the whole tick while the serial window reports busy, debug or send
                // activity, or while this page is paused, leaving any pending query as it is.
                if (_parentWindow.serialPortWindow.IsBusy
                    || _parentWindow.serialPortWindow.IsDebug
                    || _parentWindow.serialPortWindow.IsSend
                    || _isBusy)
                {
                    return;
                }

                // Ticks alternate. With nothing pending and the port open, a query is sent and the
                // link marked online; otherwise the pending query is dropped and the link marked
                // offline. A handled reply empties _cmd before the next tick, so a live link sends
                // one query per tick and stays online, while a missed reply flips it offline on
                // the following tick.
                if ((_cmd == "") && _parentWindow.serialPortWindow.GetIsOpen())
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
                // Any exception stops polling before the message box, so one failure is reported
                // once rather than on every tick.
                StopTimerQuery();
                MessageBox.Show("[8001A timerQuery_Tick] " + ex.Message);
            }
        }

        public void Communication(string cmd, string data, string currentProduct, List<byte> input)
        {
            // Replies are parsed only while the full query is pending. Any other reply falls
            // through to clearing _cmd and the busy flag.
            if (_cmd == "Query:All?")
            {
                // A reply lacking either marker is treated as incomplete. Busy is cleared but _cmd
                // stays set, so the next tick takes the offline branch.
                if (!data.Contains("QueryAll") || !data.Contains("END"))
                {
                    _parentWindow.serialPortWindow.SetBusy(false);
                    return;
                }

                // Each field is read only when its index is below v.Length - 1, so the final
                // element is never read as data. A 24-field reply reaches TAG at 22, while a
                // 10-field reply stops after index 8.
                string[] v = data.Split(',');

                if (((int)dataIndex.Sensor_R < v.Length - 1))
                {
                    // For the three sensor indicators, any value other than "0" is passed as true.
                    if (v[(int)dataIndex.Sensor_R] == "0")
                    {
                        SetR(false);
                    }
                    else
                    {
                        SetR(true);
                    }
                }
                if (((int)dataIndex.Sensor_O < v.Length - 1))
                {
                    if (v[(int)dataIndex.Sensor_O] == "0")
                    {
                        SetO(false);
                    }
                    else
                    {
                        SetO(true);
                    }
                }
                if (((int)dataIndex.Sensor_F < v.Length - 1))
                {
                    if (v[(int)dataIndex.Sensor_F] == "0")
                    {
                        SetF(false);
                    }
                    else
                    {
                        SetF(true);
                    }
                }

                // The button text names the action the next click will take. The click handler
                // reads this text back to choose which value to send.
                if (((int)dataIndex.Enable < v.Length - 1))
                {
                    if (v[(int)dataIndex.Enable] == "1")
                    {
                        buttonEnable.Content = "全局禁用";
                        buttonEnable.Background = new SolidColorBrush(Colors.YellowGreen);
                    }
                    else
                    {
                        buttonEnable.Content = "全局使能";
                        buttonEnable.Background = new SolidColorBrush(Colors.White);
                    }
                }

                if (((int)dataIndex.Limit < v.Length - 1))
                {
                    if (v[(int)dataIndex.Limit] == "1")
                    {
                        buttonLimit.Content = "关闭限位";
                        buttonLimit.Background = new SolidColorBrush(Colors.YellowGreen);
                    }
                    else
                    {
                        buttonLimit.Content = "开启限位";
                        buttonLimit.Background = new SolidColorBrush(Colors.White);
                    }
                }


                if (((int)dataIndex.TOG_DIR < v.Length - 1))
                {
                    if (v[(int)dataIndex.TOG_DIR] == "1")
                    {
                        buttonToggle.Content = "关闭方向反转";
                        buttonToggle.Background = new SolidColorBrush(Colors.YellowGreen);
                    }
                    else
                    {
                        buttonToggle.Content = "开启方向反转";
                        buttonToggle.Background = new SolidColorBrush(Colors.White);
                    }
                }


                // 0 is idle, 3 and 4 have their own labels, and any other value shows as
                // detecting.
                if (((int)dataIndex.StrokeDetectStatus < v.Length - 1))
                {
                    if (v[(int)dataIndex.StrokeDetectStatus] == "0")
                    {
                        buttonStrokeDetect.Content = "行程检测";
                        buttonStrokeDetect.Background = new SolidColorBrush(Colors.White);
                    }
                    else if (v[(int)dataIndex.StrokeDetectStatus] == "3")
                    {
                        buttonStrokeDetect.Content = "回原点中...";
                        buttonStrokeDetect.Background = new SolidColorBrush(Colors.LightGoldenrodYellow);
                    }
                    else if (v[(int)dataIndex.StrokeDetectStatus] == "4")
                    {
                        buttonStrokeDetect.Content = "写入中...";
                        buttonStrokeDetect.Background = new SolidColorBrush(Colors.LightGoldenrodYellow);
                    }
                    else
                    {
                        buttonStrokeDetect.Content = "检测中...";
                        buttonStrokeDetect.Background = new SolidColorBrush(Colors.LightGoldenrodYellow);
                    }
                }

                if (((int)dataIndex.SAD < v.Length - 1))
                {
                    textBoxSAD.Text = v[(int)dataIndex.SAD] + "°";
                }

                if (((int)dataIndex.SL < v.Length - 1))
                {
                    textBoxSL.Text = v[(int)dataIndex.SL] + "mm";
                }

                if (((int)dataIndex.SPDA < v.Length - 1))
                {
                    textBoxAutoSPED.Text = v[(int)dataIndex.SPDA];
                }

                if (((int)dataIndex.SPDM < v.Length - 1))
                {
                    textBoxManualSPED.Text = v[(int)dataIndex.SPDM];
                }

                if (((int)dataIndex.Step < v.Length - 1))
                {
                    labelStep.Content = v[(int)dataIndex.Step];
                }

                if (((int)dataIndex.Distance < v.Length - 1))
                {
                    labelDistance.Content = v[(int)dataIndex.Distance] + "mm";
                    // A non-numeric distance leaves the progress bar at its previous value, while
                    // the label still shows the raw text.
                    try
                    {
                        progressBarRun.Value = Convert.ToDouble(v[(int)dataIndex.Distance]);
                    }
                    catch
                    {
                        ;
                    }
                }

                if (((int)dataIndex.Stroke < v.Length - 1))
                {
                    textBoxStroke.Text = v[(int)dataIndex.Stroke] + "mm";
                    try
                    {
                        // The stroke becomes the bar's maximum, so the distance is shown against
                        // the full stroke.
                        progressBarRun.Maximum = Convert.ToDouble(v[(int)dataIndex.Stroke]);
                        progressBarRun.Minimum = 0;
                    }
                    catch
                    {
                        ;
                    }
                }

                if (((int)dataIndex.Delay < v.Length - 1))
                {
                    textBoxDelay.Text = v[(int)dataIndex.Delay] + "s";
                }

                if (((int)dataIndex.Current < v.Length - 1))
                {
                    textBoxCurrent.Text = v[(int)dataIndex.Current] + "A";
                }


                if (((int)dataIndex.RunTime < v.Length - 1))
                {


                    // RunTime arrives in milliseconds and is split into days and a time of day.
                    // For example, 90061000 ms gives 90061 s, which is 1 day with 3661 s left,
                    // shown as "1d 01:01:01". A value that fails to parse leaves every part zero,
                    // so "0d 00:00:00" is shown.
                    ulong runtimeInS = 0, runtimeInD = 0, hour = 0, minute = 0, sec = 0;
                    try
                    {
                        ulong runtimeInms = Convert.ToUInt64(v[(int)dataIndex.RunTime]);
                        runtimeInS = runtimeInms / 1000;
                        runtimeInD = runtimeInS / (60 * 60 * 24);
                        ulong runtimeInh = runtimeInS % (60 * 60 * 24);

                        hour = (runtimeInh / (60 * 60));
                        minute = (runtimeInh % (60 * 60)) / 60;
                        sec = (runtimeInh % (60 * 60)) % 60;
                    }
                    catch
                    {
                        ;
                    }

                    _parentWindow.serialPortWindow.SetRunTime(runtimeInD.ToString() + "d " + hour.ToString("D2") + ":" + minute.ToString("D2") + ":" + sec.ToString("D2"));
                }



                if (((int)dataIndex.PCB_Temperature < v.Length - 1))
                {
                    _parentWindow.serialPortWindow.SetTemperature(v[(int)dataIndex.PCB_Temperature]);
                }


                if (((int)dataIndex.TAG < v.Length - 1))
                {
                    // The header is reset on every reply before the tag is appended, so tags never
                    // accumulate. An empty tag leaves the plain title.
                    groupBox8001A.Header = "电动位移台驱动器(8001A)";
                    if (v[(int)dataIndex.TAG] != "")
                    {
                        groupBox8001A.Header += " --->[";
                        groupBox8001A.Header += v[(int)dataIndex.TAG];
                        groupBox8001A.Header += "]<---";
                    }
                }


                if (((int)dataIndex.PCB_TemperatureAlarm < v.Length - 1))
                {
                    // The alarm box appears on the 21st alarm reply counted since the counter last
                    // restarted. _isBusy makes ticks that run while the modal box is open return
                    // early, and the counter restarts at zero afterwards.
                    if (v[(int)dataIndex.PCB_TemperatureAlarm] == "1")
                    {
                        temperatureAlarmCnt++;
                        if(temperatureAlarmCnt > 20)
                        {
                            _isBusy = true;
                            _parentWindow.serialPortWindow.TemperatureColor = Colors.Red;
                            MessageBox.Show("温度过高, 已禁用电机驱动器，请检查驱动板状态!");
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

            // Reached by every reply except an incomplete query reply. It ends the pending query
            // so the next tick sends a fresh one.
            _cmd = "";
            _parentWindow.serialPortWindow.SetBusy(false);
        }

        private void textBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Stopping polling while a value is edited keeps incoming replies from overwriting the
            // text being typed.
            _isBusy = true;
            StopTimerQuery();
            _parentWindow.serialPortWindow.textBoxInfo.AppendText("Setting...\r\n");
        }

        private void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            _isBusy = false;
            // Blocks the UI thread for 100 ms before polling resumes.
            Thread.Sleep(100);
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
        /// Passing true sets offline.png and false sets online.png. The image is taken as the first
        /// child of the label's StackPanel content, so the casts depend on that XAML layout.
        /// </summary>
        public void SetR(bool online)
        {
            string url = "";
            if (online)
            {
                url = "pack://application:,,,/Assets/icons/offline.png";
            }
            else
            {
                url = "pack://application:,,,/Assets/icons/online.png";
            }
            ((Image)((StackPanel)labelR.Content).Children[0]).Source = new BitmapImage(new Uri(url));
        }

        public void SetO(bool online)
        {
            string url = "";
            if (online)
            {
                url = "pack://application:,,,/Assets/icons/offline.png";
            }
            else
            {
                url = "pack://application:,,,/Assets/icons/online.png";
            }
            ((Image)((StackPanel)labelO.Content).Children[0]).Source = new BitmapImage(new Uri(url));
        }

        public void SetF(bool online)
        {
            string url = "";
            if (online)
            {
                url = "pack://application:,,,/Assets/icons/offline.png";
            }
            else
            {
                url = "pack://application:,,,/Assets/icons/online.png";
            }
            ((Image)((StackPanel)labelF.Content).Children[0]).Source = new BitmapImage(new Uri(url));
        }


        private void buttonSAD_Click(object sender, RoutedEventArgs e)
        {
            // Strips the unit suffix that Communication appends, so only the number is sent.
            SendCmd("PARAmeter:STEP:ANGLE " + textBoxSAD.Text.Replace("°", ""));
        }

        private void buttonSL_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("PARAmeter:SCRew:LEAD " + textBoxSL.Text.Replace("mm", ""));
        }

        private void buttonAutoSPED_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("PARAmeter:SPEED:Auto " + textBoxAutoSPED.Text);
        }

        private void buttonManualSPED_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("PARAmeter:SPEED:MANUal " + textBoxManualSPED.Text);
        }

        private void buttonLimit_Click(object sender, RoutedEventArgs e)
        {
            // Sends the opposite of the last reported state, because the button text was set from
            // the most recent reply.
            if (buttonLimit.Content.ToString() == "开启限位")
            {
                SendCmd("PARAmeter:LIMit 1");
            }
            else
            {
                SendCmd("PARAmeter:LIMit 0");
            }

        }

        private void buttonEnable_Click(object sender, RoutedEventArgs e)
        {
            if (buttonEnable.Content.ToString() == "全局使能")
            {
                SendCmd("CONFig:ENABle 1");
            }
            else
            {
                SendCmd("CONFig:ENABle 0");
            }
        }

        private void buttonToggle_Click(object sender, RoutedEventArgs e)
        {
            if (buttonToggle.Content.ToString() == "开启方向反转")
            {
                SendCmd("PARAmeter:TOGgle:DIR 1");
            }
            else
            {
                SendCmd("PARAmeter:TOGgle:DIR 0");
            }
        }

        private void buttonForward_Click(object sender, RoutedEventArgs e)
        {
            // The position handlers send 1 for forward, 2 for stop, 0 for reverse and 3 for go
            // home.
            SendCmd("CONFig:POSition 1");
        }

        private void buttonStop_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("CONFig:POSition 2");
        }

        private void buttonReverse_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("CONFig:POSition 0");
        }

        private void buttonStrokeDetect_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("PARAmeter:STRoke:DETect");
        }

        private void buttonDistanceClear_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("CONFig:POSition:CLEAR");
        }

        private void buttonStroke_Click(object sender, RoutedEventArgs e)
        {
            // The stroke value from the text box is sent without the "mm" that Communication
            // appends.
            SendCmd("PARAmeter:STRoke " + textBoxStroke.Text.Replace("mm", ""));
        }

        private void buttonGoHome_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("CONFig:POSition 3");
        }

        private void buttonRestart_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("SYStem:RESTart");
        }

        private void buttonRELP_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("CONFig:MOVe:RELative " + textBoxREL.Text.Replace("mm", ""));
        }

        private void buttonABSP_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("CONFig:MOVe:ABSolute:NORmal " + textBoxABS.Text.Replace("mm", ""));
        }

        private void buttonRELN_Click(object sender, RoutedEventArgs e)
        {
            // The negative direction prefixes a minus sign to the same text box value the positive
            // button sends.
            SendCmd("CONFig:MOVe:RELative -" + textBoxREL.Text.Replace("mm", ""));
        }

        private void buttonABSN_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("CONFig:MOVe:ABSolute:NORmal -" + textBoxABS.Text.Replace("mm", ""));
        }

        private void buttonAtoB_Click(object sender, RoutedEventArgs e)
        {
            // Sends start, end and delay comma-separated, each with its unit removed. For example,
            // "10mm", "20mm" and "2s" become "CONFig:MOVe:ABSolute:A2B 10,20,2".
            SendCmd("CONFig:MOVe:ABSolute:A2B " + textBoxX1.Text.Replace("mm", "") + "," + textBoxX2.Text.Replace("mm", "") + "," + textBoxDelay.Text.Replace("s", ""));
        }

        private void buttonCurrent_Click(object sender, RoutedEventArgs e)
        {
            // Removes every "A" character, which is the unit Communication appends to the current.
            SendCmd("PARAmeter:CURRent " + textBoxCurrent.Text.Replace("A", ""));
        }
    }
}
