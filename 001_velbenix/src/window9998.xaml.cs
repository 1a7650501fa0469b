/*
 * Shows one device's readings, limits and output switches on a page and keeps them current by
 * polling over the serial port owned by the parent window. A 100 ms dispatcher timer sends
 * "Query:All?" when the port is not busy, not in debug mode and not sending, and no text box on
 * this page is being edited; it records the command in _cmd. The reply later arrives through
 * Communication, which splits it by commas and fills labels, text boxes, check boxes and group
 * colours by field position. Communication then clears _cmd and the port's busy flag so the next
 * tick can poll again. Buttons and check boxes send "Set:..." commands built from the edited
 * values. Polling runs only between page load and unload, and pauses while a text box has focus so
 * replies do not overwrite a value being typed.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace velbenix
{
    /// <summary>
    /// Window9998.xaml 的交互逻辑
    /// </summary>
    public partial class Window9998 : Page,InterfaceCommunication
    {
        /// <summary>
        /// True while a text box has focus; the timer tick skips polling while it is set.
        /// </summary>
        private bool _isBusy = false;
        /// <summary>
        /// Command awaiting a reply: "Query:All?" after a poll is sent, empty otherwise. The tick
        /// uses it to tell an unanswered poll from an idle state, and Communication parses a reply
        /// only while it holds the query.
        /// </summary>
        private string _cmd = "";
        /// <summary>
        /// Position of each comma-separated field in the query reply, so a member's numeric value
        /// is its index in the split array. Fields come in groups of reading, upper limit and lower
        /// limit: GHz at 1 to 3, MHz 4 to 6, PD1 7 to 9, PD2 10 to 12, T1 13 to 15 and T2 16 to 18.
        /// Inserting or reordering members shifts every later index, and the order must match the
        /// device's field order.
        /// </summary>
        private enum dataIndex
        {
            head = 0,
            GHz, GHz_Max, GHz_Min,
            MHz, MHz_Max, MHz_Min,
            PD1, PD1_Max, PD1_Min,
            PD2, PD2_Max, PD2_Min,
            T1, T1_Max, T1_Min,
            T2, T2_Max, T2_Min,
            /// <summary>
            /// Index 19; output 1's status is followed by its six enable flags at 20 to 25, and
            /// output 2 repeats the same layout at 26 to 32.
            /// </summary>
            OUT1_Status,//输出1使能状态,输出1是否正常
            OUT1_GHz,//输出1-GHz使能状态
            OUT1_MHz,//输出1-MHz使能状态
            OUT1_t1,//输出1-t1使能状态
            OUT1_PD1,//输出1-PD1使能状态
            OUT1_PD2,//输出1-PD2使能状态
            OUT1_t2,//输出1-t2使能状态
            OUT2_Status,//输出2使能状态,输出2是否正常
            OUT2_GHz,//输出2-GHz使能状态
            OUT2_MHz,//输出2-MHz使能状态
            OUT2_t1,//输出2-t1使能状态
            OUT2_PD1,//输出2-PD1使能状态
            OUT2_PD2,//输出2-PD2使能状态
            OUT2_t2,//输出2-t2使能状态
            /// <summary>
            /// Index 33; Communication divides this value by 1000 to get whole seconds before
            /// splitting it into days and clock time.
            /// </summary>
            RunTime,//运行时间
            /// <summary>
            /// Index 34; Communication does not read this field.
            /// </summary>
            Product,//产品编号
            TAG,
            /// <summary>
            /// Index 36, the highest field read. With end at 37, a reply needs at least 38 fields
            /// for this one to pass the length guard.
            /// </summary>
            PCB_Temperature,//PCB板温度
            end
        }

        /// <summary>
        /// Ticks on the UI thread, so the tick handler can touch controls directly. The timer is
        /// created stopped and runs only between StartTimerQuery and StopTimerQuery.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timerQuery = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Gives access to the shared serialPortWindow, which owns the port, the busy, online and
        /// debug flags, and the info text box.
        /// </summary>
        private MainWindow _parentWindow;
        public Window9998(MainWindow parent)
        {
            InitializeComponent();
            _parentWindow = parent;
            // Sets the interval and handler once; starting is left to Page_Loaded.
            Init_Timer();
        }

        #region Communicate
        /// <summary>
        /// Parses the reply only when the pending command was the full query. Any other reply just
        /// ends the wait. The shared port is released for every reply, and the pending command is
        /// cleared for all but an incomplete query reply.
        /// </summary>
        public void Communication(string cmd, string data, string currentProduct, List<byte> input)
        {
            // Replies to setting commands also arrive here; they skip parsing and go straight to
            // the shared cleanup at the end.
            if (_cmd == "Query:All?")
            {
                //失败的时候，会读取上一次的数据
                if (data.Contains("QueryAll") == false || data.Contains("END") == false)
                {
                    // _cmd keeps the query here. The next tick therefore sees an unanswered poll,
                    // marks the device offline and clears _cmd, and the tick after that polls
                    // again. Until then the controls keep the values from the last good reply.
                    _parentWindow.serialPortWindow.SetBusy(false);
                    return;
                }
                // Fields are matched by position only. For example, a reply "H,12.5,13,12,..."
                // gives temp[1] = "12.5", shown as "12.5GHz", and temp[2] = "13" as the GHz upper
                // limit.
                string[] temp = data.Split(',');
                // A field is used only when at least one more field follows it. The last field of
                // the reply is therefore never read as a value, and a short reply simply leaves
                // later controls unchanged. For OUT1_Status (index 19) the reply needs 21 or more
                // fields.
                if ((int)dataIndex.OUT1_Status < temp.Length - 1)
                {
                    // Exactly "1" shows the output group in green; any other text, including "0"
                    // or an empty field, shows crimson.
                    if (temp[(int)dataIndex.OUT1_Status] == "1") //输出1
                    {
                        groupBoxOut1.Background = new SolidColorBrush(Colors.YellowGreen);
                    }
                    else
                    {
                        groupBoxOut1.Background = new SolidColorBrush(Colors.Crimson);
                    }
                }
                if ((int)dataIndex.OUT2_Status < temp.Length - 1)
                {
                    if (temp[(int)dataIndex.OUT2_Status] == "1") //输出2
                    {
                        groupBoxOut2.Background = new SolidColorBrush(Colors.YellowGreen);
                    }
                    else
                    {
                        groupBoxOut2.Background = new SolidColorBrush(Colors.Crimson);
                    }
                }

                if ((int)dataIndex.GHz < temp.Length - 1)
                {
                    // Readings go to labels and limits go to text boxes, each with its unit
                    // appended; the Set buttons later read these same text boxes.
                    labelGHz.Content = temp[(int)dataIndex.GHz] + "GHz";
                }
                if ((int)dataIndex.GHz_Max < temp.Length - 1)
                {
                    textBoxGHzMax.Text = temp[(int)dataIndex.GHz_Max] + "GHz";
                }
                if ((int)dataIndex.GHz_Min < temp.Length - 1)
                {
                    textBoxGHzMin.Text = temp[(int)dataIndex.GHz_Min] + "GHz";
                }

                if ((int)dataIndex.MHz < temp.Length - 1)
                {
                    labelMHz.Content = temp[(int)dataIndex.MHz] + "MHz";
                }
                if ((int)dataIndex.MHz_Max < temp.Length - 1)
                {
                    textBoxMHzMax.Text = temp[(int)dataIndex.MHz_Max] + "MHz";
                }
                if ((int)dataIndex.MHz_Min < temp.Length - 1)
                {
                    textBoxMHzMin.Text = temp[(int)dataIndex.MHz_Min] + "MHz";
                }

                if ((int)dataIndex.PD1 < temp.Length - 1)
                {
                    labelPD1.Content = temp[(int)dataIndex.PD1] + "mA";
                }
                if ((int)dataIndex.PD1_Max < temp.Length - 1)
                {
                    textBoxPD1Max.Text = temp[(int)dataIndex.PD1_Max] + "mA";
                }
                if ((int)dataIndex.PD1_Min < temp.Length - 1)
                {
                    textBoxPD1Min.Text = temp[(int)dataIndex.PD1_Min] + "mA";
                }

                if ((int)dataIndex.PD2 < temp.Length - 1)
                {
                    labelPD2.Content = temp[(int)dataIndex.PD2] + "mA";
                }
                if ((int)dataIndex.PD2_Max < temp.Length - 1)
                {
                    textBoxPD2Max.Text = temp[(int)dataIndex.PD2_Max] + "mA";
                }
                if ((int)dataIndex.PD2_Min < temp.Length - 1)
                {
                    textBoxPD2Min.Text = temp[(int)dataIndex.PD2_Min] + "mA";
                }

                if ((int)dataIndex.T1 < temp.Length - 1)
                {
                    labelt1.Content = temp[(int)dataIndex.T1] + "℃";
                }
                if ((int)dataIndex.T1_Max < temp.Length - 1)
                {
                    textBoxt1Max.Text = temp[(int)dataIndex.T1_Max] + "℃";
                }
                if ((int)dataIndex.T1_Min < temp.Length - 1)
                {
                    textBoxt1Min.Text = temp[(int)dataIndex.T1_Min] + "℃";
                }

                if ((int)dataIndex.T2 < temp.Length - 1)
                {
                    labelt2.Content = temp[(int)dataIndex.T2] + "℃";
                }
                if ((int)dataIndex.T2_Max < temp.Length - 1)
                {
                    textBoxt2Max.Text = temp[(int)dataIndex.T2_Max] + "℃";
                }
                if ((int)dataIndex.T2_Min < temp.Length - 1)
                {
                    textBoxt2Min.Text = temp[(int)dataIndex.T2_Min] + "℃";
                }

                if ((int)dataIndex.OUT1_GHz < temp.Length - 1)
                {
                    // Same rule as the status fields: only "1" ticks the box, and anything else
                    // clears it.
                    if (temp[(int)dataIndex.OUT1_GHz] == "1") //输出1
                    {
                        checkBoxGHz1.IsChecked = true;
                    }
                    else
                    {
                        checkBoxGHz1.IsChecked = false;
                    }
                }
                if ((int)dataIndex.OUT1_MHz < temp.Length - 1)
                {
                    if (temp[(int)dataIndex.OUT1_MHz] == "1") //输出1
                    {
                        checkBoxMHz1.IsChecked = true;
                    }
                    else
                    {
                        checkBoxMHz1.IsChecked = false;
                    }
                }
                if ((int)dataIndex.OUT1_t1 < temp.Length - 1)
                {
                    if (temp[(int)dataIndex.OUT1_t1] == "1") //输出1
                    {
                        checkBoxt11.IsChecked = true;
                    }
                    else
                    {
                        checkBoxt11.IsChecked = false;
                    }
                }
                if ((int)dataIndex.OUT1_PD1 < temp.Length - 1)
                {
                    if (temp[(int)dataIndex.OUT1_PD1] == "1") //输出1
                    {
                        checkBoxPD11.IsChecked = true;
                    }
                    else
                    {
                        checkBoxPD11.IsChecked = false;
                    }
                }
                if ((int)dataIndex.OUT1_PD2 < temp.Length - 1)
                {
                    if (temp[(int)dataIndex.OUT1_PD2] == "1") //输出1
                    {
                        checkBoxPD21.IsChecked = true;
                    }
                    else
                    {
                        checkBoxPD21.IsChecked = false;
                    }
                }
                if ((int)dataIndex.OUT1_t2 < temp.Length - 1)
                {
                    if (temp[(int)dataIndex.OUT1_t2] == "1") //输出1
                    {
                        checkBoxt21.IsChecked = true;
                    }
                    else
                    {
                        checkBoxt21.IsChecked = false;
                    }
                }
                if ((int)dataIndex.OUT2_GHz < temp.Length - 1)
                {
                    if (temp[(int)dataIndex.OUT2_GHz] == "1") //输出2
                    {
                        checkBoxGHz2.IsChecked = true;
                    }
                    else
                    {
                        checkBoxGHz2.IsChecked = false;
                    }
                }
                if ((int)dataIndex.OUT2_MHz < temp.Length - 1)
                {
                    if (temp[(int)dataIndex.OUT2_MHz] == "1") //输出2
                    {
                        checkBoxMHz2.IsChecked = true;
                    }
                    else
                    {
                        checkBoxMHz2.IsChecked = false;
                    }
                }
                if ((int)dataIndex.OUT2_t1 < temp.Length - 1)
                {
                    if (temp[(int)dataIndex.OUT2_t1] == "1") //输出2
                    {
                        checkBoxt12.IsChecked = true;
                    }
                    else
                    {
                        checkBoxt12.IsChecked = false;
                    }
                }
                if ((int)dataIndex.OUT2_PD1 < temp.Length - 1)
                {
                    if (temp[(int)dataIndex.OUT2_PD1] == "1") //输出2
                    {
                        checkBoxPD12.IsChecked = true;
                    }
                    else
                    {
                        checkBoxPD12.IsChecked = false;
                    }
                }
                if ((int)dataIndex.OUT2_PD2 < temp.Length - 1)
                {
                    if (temp[(int)dataIndex.OUT2_PD2] == "1") //输出2
                    {
                        checkBoxPD22.IsChecked = true;
                    }
                    else
                    {
                        checkBoxPD22.IsChecked = false;
                    }
                }
                if ((int)dataIndex.OUT2_t2 < temp.Length - 1)
                {
                    if (temp[(int)dataIndex.OUT2_t2] == "1") //输出2
                    {
                        checkBoxt22.IsChecked = true;
                    }
                    else
                    {
                        checkBoxt22.IsChecked = false;
                    }
                }

                if ((int)dataIndex.RunTime < temp.Length - 1)
                {
                    // These stay 0 if parsing fails, so an unreadable value shows as "0d 00:00:00"
                    // instead of stopping the rest of the update.
                    ulong day = 0;
                    ulong hour = 0;
                    ulong minute = 0;
                    ulong second = 0;
                    try
                    {
                        // Parse throws on non-digits, a sign or a value above UInt64.MaxValue, and
                        // the empty catch absorbs it. Example: 90061000 gives 90061 s, so day 1
                        // with remainder 3661, then hour 1, minute 1 and second 1, shown as "1d
                        // 01:01:01".
                        ulong second_sum = (UInt64.Parse(temp[(int)dataIndex.RunTime])) / 1000;
                        day = second_sum / (3600 * 24);
                        ulong remain_runtime = second_sum % (3600 * 24);
                        hour = remain_runtime / 3600;
                        minute = (remain_runtime % 3600) / 60;
                        second = (remain_runtime % 3600) % 60;
                    }
                    catch
                    {
                    }
                    // D2 pads hours, minutes and seconds to two digits; days are not padded.
                    _parentWindow.serialPortWindow.SetRunTime(day.ToString() + "d " + hour.ToString("D2") + ":" + minute.ToString("D2") + ":" + second.ToString("D2"));
                }
                if ((int)dataIndex.PCB_Temperature < temp.Length - 1)
                {
                    // Passed on as raw text, without a unit or any parsing.
                    _parentWindow.serialPortWindow.SetTemperature(temp[(int)dataIndex.PCB_Temperature]);
                }
                // An empty tag leaves the header as it is, including any earlier tag.
                if ((int)dataIndex.TAG < temp.Length - 1 && temp[(int)dataIndex.TAG] != "")
                {
                    string oldHeader = groupBox9998.Header?.ToString();
                    // Cuts off a tag added by an earlier reply so that tags do not pile up. A
                    // header without the " --->[" marker is kept whole.
                    int tagStart = oldHeader == null ? -1 : oldHeader.IndexOf(" --->[");
                    if (tagStart >= 0)
                    {
                        groupBox9998.Header = oldHeader.Substring(0, tagStart);
                    }
                    // If the header is null, null?.ToString() yields null and concatenation treats
                    // it as empty, giving " --->[tag]<---". A header "Device" with tag "A1"
                    // becomes "Device --->[A1]<---".
                    groupBox9998.Header = (groupBox9998.Header?.ToString())+" --->[";
                    groupBox9998.Header = (groupBox9998.Header?.ToString()) + temp[(int)dataIndex.TAG];
                    groupBox9998.Header = (groupBox9998.Header?.ToString()) + "]<---";
                }
            }
            // Runs for every reply except an incomplete query reply, so the next tick may send
            // again.
            _cmd = "";
            _parentWindow.serialPortWindow.SetBusy(false);
        }
        #endregion  Communicate

        #region Internet
        /// <summary>
        /// Each free tick either sends one poll or, if a poll is still pending, abandons it. An
        /// unanswered poll therefore costs one tick marked offline before the next send.
        /// </summary>
        private void timerQuery_Tick(object sender, EventArgs e)
        {
            try
            {
                if (_parentWindow.serialPortWindow.IsBusy || _parentWindow.serialPortWindow.IsDebug
                    || _parentWindow.serialPortWindow.IsSend || _isBusy)
                {
                    return;
                }
                // An unopened port also takes the else branch, so a closed port is reported
                // offline on every free tick.
                if (_cmd == "" && _parentWindow.serialPortWindow.GetIsOpen())
                {
                    _cmd = "Query:All?";
                    Send(_cmd);
                    // Online is reported as soon as the query is sent, before any reply arrives.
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
                // Any exception stops polling. It resumes only when StartTimerQuery runs again, as
                // on page load or when a text box loses focus.
                StopTimerQuery();
                MessageBox.Show("[9998 timerQuery_Tick] " + ex.Message);
            }
        }

        //初始化计时器
        private void Init_Timer()
        {
            timerQuery.Interval = TimeSpan.FromMilliseconds(100);//时间间隔为100毫秒
            timerQuery.Tick += new EventHandler(timerQuery_Tick);
            // The stop is queued through the dispatcher, so a StartTimerQuery queued after it
            // still takes effect.
            StopTimerQuery();
        }

        public void StartTimerQuery()
        {
            // Queued with BeginInvoke so callers on any thread can use it; the timer changes later
            // on the UI thread, in queue order.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Starts only a stopped timer, so repeated calls from loading and focus changes
                // leave a running timer alone.
                if (timerQuery.IsEnabled == false)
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

        /// <summary>
        /// Used only for the periodic query; setting commands go through SendCmd.
        /// </summary>
        private void Send(string cmd)
        {
            _parentWindow.serialPortWindow.Send(cmd);
        }
        private void SendCmd(string cmd)
        {
            _parentWindow.serialPortWindow.SendCmd(cmd);
        }
        #endregion Internet

        #region 界面响应
        /// <summary>
        /// Pauses polling while a value is edited, because a query reply would overwrite the text
        /// box being typed in.
        /// </summary>
        private void textBox_GotFocus(object sender, RoutedEventArgs e)
        {
            _isBusy = true;
            StopTimerQuery();
            _parentWindow.serialPortWindow.textBoxInfo.AppendText("Setting...\r\n");
        }
        private void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clearing the flag alone would not resume polling, since GotFocus also stopped the
            // timer; both steps are needed.
            _isBusy = false;
            Thread.Sleep(100);
            StartTimerQuery();
        }

        #endregion 界面响应

        #region 界面-函数
        /// <summary>
        /// Together with Page_Unloaded, this limits polling to the time the page is loaded.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            StartTimerQuery();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            StopTimerQuery();
        }
        private void buttonPD1Max_Click(object sender, RoutedEventArgs e)
        {
            // Sends the box text as it stands, whether typed by the user or last filled in by
            // Communication.
            SendCmd("Set:CURRent:PD1:MAX "+ textBoxPD1Max.Text);
        }

        private void buttonPD1Min_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("Set:CURRent:PD1:MIN " + textBoxPD1Min.Text);
        }

        private void buttonPD2Max_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("Set:CURRent:PD2:MAX " + textBoxPD2Max.Text);
        }

        private void buttonPD2Min_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("Set:CURRent:PD2:MIN " + textBoxPD2Min.Text);
        }

        private void buttont1Max_Click(object sender, RoutedEventArgs e)
        {
            // Strips the ℃ that Communication appends so that only the number is sent; for
            // example, "45℃" sends "Set:TEMPerature1:MAX 45".
            SendCmd("Set:TEMPerature1:MAX " + textBoxt1Max.Text.Replace("℃",""));
        }

        private void buttont1Min_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("Set:TEMPerature1:MIN " + textBoxt1Min.Text.Replace("℃", ""));
        }

        private void buttont2Max_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("Set:TEMPerature2:MAX " + textBoxt2Max.Text.Replace("℃", ""));
        }

        private void buttont2Min_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("Set:TEMPerature2:MIN " + textBoxt2Min.Text.Replace("℃", ""));
        }

        private void buttonGHzMax_Click(object sender, RoutedEventArgs e)
        {
            // Works like the temperature setters, but removes the GHz suffix.
            SendCmd("Set:FREQuency:GHz:MAX "+ textBoxGHzMax.Text.Replace("GHz", ""));
        }

        private void buttonGHzMin_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("Set:FREQuency:GHz:MIN "+ textBoxGHzMin.Text.Replace("GHz", ""));
        }

        private void buttonMHzMax_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("Set:FREQuency:MHz:MAX "+ textBoxMHzMax.Text);
        }

        private void buttonMHzMin_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("Set:FREQuency:MHz:MIN "+ textBoxMHzMin.Text);
        }
        private void buttonReserved_Click(object sender, RoutedEventArgs e)
        {

        }
        private void buttonReset_Click(object sender, RoutedEventArgs e)
        {
            // Asks the device to restart; no confirmation is shown first.
            SendCmd("SYStem:RESTart");
        }
        /// <summary>
        /// One handler serves all twelve output check boxes. The sender's identity picks the output
        /// and quantity, and its checked state becomes 1 or 0.
        /// </summary>
        private void CheckBox_IsChecked(object sender, RoutedEventArgs e)
        {
            CheckBox temp = sender as CheckBox;
            byte useStatus = 0;
            // IsChecked is bool?, so null (indeterminate) counts as unchecked and sends 0.
            if (temp.IsChecked == true)
            {
                useStatus = 1;
            }
            if (temp == checkBoxGHz1)
            {
                SendCmd("Set:OUTPut1:GHz " + useStatus);
            }
            else if (temp == checkBoxMHz1)
            {
                SendCmd("Set:OUTPut1:MHz " + useStatus);
            }
            else if (temp == checkBoxPD11)
            {
                SendCmd("Set:OUTPut1:PD1 " + useStatus);
            }
            else if (temp == checkBoxPD21)
            {
                SendCmd("Set:OUTPut1:PD2 " + useStatus);
            }
            else if (temp == checkBoxt11)
            {
                SendCmd("Set:OUTPut1:t1 " + useStatus);
            }
            else if (temp == checkBoxt21)
            {
                SendCmd("Set:OUTPut1:t2 " + useStatus);
            }
            else if (temp == checkBoxGHz2)
            {
                SendCmd("Set:OUTPut2:GHz " + useStatus);
            }
            else if (temp == checkBoxMHz2)
            {
                SendCmd("Set:OUTPut2:MHz " + useStatus);
            }
            else if (temp == checkBoxPD12)
            {
                SendCmd("Set:OUTPut2:PD1 " + useStatus);
            }
            else if (temp == checkBoxPD22)
            {
                SendCmd("Set:OUTPut2:PD2 " + useStatus);
            }
            else if (temp == checkBoxt12)
            {
                SendCmd("Set:OUTPut2:t1 " + useStatus);
            }
            else if (temp == checkBoxt22)
            {
                SendCmd("Set:OUTPut2:t2 " + useStatus);
            }
            else
            {
                // Reached only if this handler is attached to a check box not listed above.
                MessageBox.Show("未知选项");
            }
        }
        #endregion 界面-函数
    }
}
