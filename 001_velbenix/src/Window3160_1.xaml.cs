/*
 * Polls a 3160 or 3161 driver board over the parent window's serial link and copies each status
 * frame into this page's controls. A 100 ms DispatcherTimer sends "Query:All?" when the serial
 * window and this page are idle and no query is waiting. The reply arrives through Communication,
 * which splits it on commas, picks fields by position using the enum for the current product, and
 * fills text boxes, labels and toggle buttons. _cmd links the two paths: the tick sets it,
 * Communication clears it, and a tick that still finds it set reports the board offline. Each
 * button sends one command built from its text box, and focusing a text box pauses polling so the
 * next frame does not overwrite the edit.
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
    /// <summary>
    /// Window3160_1.xaml 的交互逻辑
    /// </summary>
    public partial class Window3160_1 : Page, InterfaceCommunication
    {
        /// <summary>
        /// Holds the query that is waiting for a reply; an empty string means none is waiting. Only
        /// the tick sets it, and both the tick and Communication clear it.
        /// </summary>
        private string _cmd = "";
        /// <summary>
        /// Local pause flag that every tick checks. It is set while a text box has focus and while
        /// the overheat message box is open.
        /// </summary>
        private bool _isBusy = false;
        /// <summary>
        /// Polling timer. Init_Timer sets its interval and handler, Page_Loaded starts it and
        /// Page_Unloaded stops it.
        /// </summary>
        private DispatcherTimer timerQuery = new DispatcherTimer();
        /// <summary>
        /// Last chart values parsed from a frame. A field that fails to convert keeps the value
        /// from an earlier frame.
        /// </summary>
        private PID_t PID;
        private MainWindow _parentWindow;
        /// <summary>
        /// Chart window, created on demand by buttonDrawChart_Click and null until then.
        /// </summary>
        private WindowWave _windowWave;
        /// <summary>
        /// Startup-enable state from the most recent parsed frame. The 3161 branch uses it to
        /// enable or disable the startup current and hold-time controls.
        /// </summary>
        private bool _startup = false;

        /// <summary>
        /// Counts frames that carry the alarm flag. When the count passes 20 the overheat box is
        /// shown and the count is reset. A frame without the alarm does not reset it, so alarms
        /// separated by normal frames still add up.
        /// </summary>
        private int temperatureAlarmCnt = 0;

        /// <summary>
        /// Every send, status and busy call goes through the parent's serialPortWindow, so the
        /// parent must be non-null. The timer is configured here but stays stopped until the page
        /// loads.
        /// </summary>
        public Window3160_1(MainWindow parent)
        {
            InitializeComponent();

            _parentWindow = parent;
            Init_Timer();
        }

        //3160
        private enum dataIndex3160
        {
            /// <summary>
            /// Each member's value is the zero-based index of its field in a comma-split 3160
            /// frame. head is 0, so TEC_coolCurrentLimit is 1 and PCB_TemperatureAlarm is 22. The
            /// member order is the frame layout, so inserting or moving a member shifts every later
            /// field.
            /// </summary>
            head,
            TEC_coolCurrentLimit,
            TEC_coolVoltageLimit,
            TEC_heatCurrentLimit,
            TEC_heatVoltageLimit,
            TEC_current,
            TEC_state,
            NTC_R0,
            NTC_T0,
            NTC_beta,
            PID_Kp,
            PID_Ki,
            PID_Kd,
            PID_temperatureSet,
            PID_temperatureFeedback,
            PID_currentOutput,
            Startup_enable,
            TEC_Voltage,
            RunTime,
            Product,
            TAG,
            PCB_Temperature,
            PCB_TemperatureAlarm,
            end
        }

        //3161
        private enum dataIndex3161
        {
            /// <summary>
            /// Uses the same scheme for 3161 frames, which carry the LD fields first: LD_currentSet
            /// is 1, TEC_state is 11 and PCB_TemperatureAlarm is 33. Names shared with
            /// dataIndex3160 have different indices here, so each branch must use its own enum.
            /// </summary>
            head,
            LD_currentSet,
            LD_current,
            LD_voltageLimit,
            LD_currentLimit,
            LD_state,
            TEC_coolCurrentLimit,
            TEC_coolVoltageLimit,
            TEC_heatCurrentLimit,
            TEC_heatVoltageLimit,
            TEC_current,
            TEC_state,
            NTC_R0,
            NTC_T0,
            NTC_beta,
            PID_Kp,
            PID_Ki,
            PID_Kd,
            PID_temperatureSet,
            PID_temperatureFeedback,
            PID_currentOutput,
            Startup_enable,
            Startup_LD1H,
            Startup_LD1L,
            Startup_LD1T,
            LD_Voltage,
            TEC_Voltage,
            RunTime,
            Product,
            Startup_isSoft,
            TAG,
            PCB_Temperature,
            Out_LD1_current,
            PCB_TemperatureAlarm,
            end
        }

        /// <summary>
        /// Called with each reply from the serial window. Data is parsed only while a Query:All? is
        /// waiting. Any other reply skips straight to the end, which clears _cmd and releases the
        /// port's busy flag so the next tick can query again.
        /// </summary>
        public void Communication(string cmd, string data, string currentProduct, List<byte> input)
        {
            if (_cmd == "Query:All?")
            {
                // A frame missing either marker is treated as partial and dropped. Returning early
                // frees the port but keeps _cmd as "Query:All?", so the next tick clears it.
                if (!data.Contains("QueryAll") || !data.Contains("END"))
                {
                    _parentWindow.serialPortWindow.SetBusy(false);
                    return;
                }
                // After the split, split[i] is the field at enum index i. For example, in a 3160
                // frame split[6] is TEC_state.
                string[] split = data.Split(',');

                // currentProduct selects the frame layout. Any other value parses no fields and
                // only refreshes the chart below.
                if(currentProduct == "3160")
                {
                    // The header is reset on every frame before the TAG field is appended further
                    // down, so the tag does not pile up across frames.
                    groupBox3160_1.Header = "16A TEC驱动器(3160)";
                    
                    // The 3160 layout has no LD fields, so every LD, startup-current and
                    // output-threshold control is disabled.
                    textBoxLD1CurrentMax.IsEnabled = false;
                    textBoxLD1VoltageMax.IsEnabled = false;
                    textBoxLD1CurrentSet.IsEnabled = false;
                    textBoxLD1H.IsEnabled = false;
                    textBoxLD1L.IsEnabled = false;
                    textBoxLD1T.IsEnabled = false;
                    textBoxOut1.IsEnabled = false;

                    buttonLD1CurrentMax.IsEnabled = false;
                    buttonLD1VoltageMax.IsEnabled = false;
                    buttonLD1CurrentSet.IsEnabled = false;
                    buttonLD1H.IsEnabled = false;
                    buttonLD1L.IsEnabled = false;
                    buttonLD1T.IsEnabled = false;
                    buttonOpenLD1.IsEnabled = false;
                    buttonOut1.IsEnabled = false;

                    // A field is read only when its index is less than Length - 1, so at least one
                    // element must follow it and the final element is never read as a value. With
                    // TEC_state at 6, the frame needs at least 8 elements.
                    if((int)dataIndex3160.TEC_state < split.Length - 1)
                    {
                        // Only the exact text "1" counts as on. buttonOpenTEC_Click compares the
                        // caption set here to choose its command, so the strings in both places
                        // must match exactly.
                        if(split[(int)dataIndex3160.TEC_state] == "1")
                        {
                            buttonOpenTEC.Content = "停止TEC";
                            buttonOpenTEC.Background = new SolidColorBrush(System.Windows.Media.Colors.YellowGreen);
                        }
                        else
                        {
                            buttonOpenTEC.Content = "启动TEC";
                            buttonOpenTEC.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
                        }
                    }

                    if ((int)dataIndex3160.PID_temperatureFeedback < split.Length - 1)
                    {
                        labelTECTemperature.Content = split[(int)dataIndex3160.PID_temperatureFeedback] + "℃";
                        //画图
                        try
                        {
                            // The chart value is parsed separately from the display text. A
                            // non-numeric field still appears in the label but leaves PID.feedback
                            // unchanged.
                            PID.feedback = Convert.ToDouble(split[(int)dataIndex3160.PID_temperatureFeedback]);
                        }
                        catch { }
                    }
                    if ((int)dataIndex3160.PID_temperatureSet < split.Length - 1)
                    {
                        // Writing the set point into the editable box overwrites any unsaved edit,
                        // which is why focusing a text box stops polling.
                        textBoxTemperatureSet.Text = split[(int)dataIndex3160.PID_temperatureSet] + "℃";
                        //画图
                        try
                        {
                            PID.target = Convert.ToDouble(split[(int)dataIndex3160.PID_temperatureSet]);
                        }
                        catch { }
                    }
                    // Limits are shown with a unit suffix, and the matching limit buttons send the
                    // text unchanged. A value left as "8V" goes out as "TEC:LIMit:COOL:VOLTage
                    // 8V".
                    if ((int)dataIndex3160.TEC_coolVoltageLimit < split.Length - 1)
                    {
                        textBoxTECCoolVoltageMax.Text = split[(int)dataIndex3160.TEC_coolVoltageLimit] + "V";
                    }
                    if ((int)dataIndex3160.TEC_coolCurrentLimit < split.Length - 1)
                    {
                        textBoxTECCoolCurrentMax.Text = split[(int)dataIndex3160.TEC_coolCurrentLimit] + "A";
                    }
                    if ((int)dataIndex3160.TEC_heatVoltageLimit < split.Length - 1)
                    {
                        textBoxTECHeatVoltageMax.Text = split[(int)dataIndex3160.TEC_heatVoltageLimit] + "V";
                    }
                    if ((int)dataIndex3160.TEC_heatCurrentLimit < split.Length - 1)
                    {
                        textBoxTECHeatCurrentMax.Text = split[(int)dataIndex3160.TEC_heatCurrentLimit] + "A";
                    }
                    if ((int)dataIndex3160.TEC_current < split.Length - 1)
                    {
                        labelTECCurrent.Content = split[(int)dataIndex3160.TEC_current] + "A";
                        //画图
                        try
                        {
                            PID.TEC_current = Convert.ToDouble(split[(int)dataIndex3160.TEC_current]);
                        }
                        catch { }
                    }
                    if ((int)dataIndex3160.NTC_R0 < split.Length - 1)
                    {
                        double ntcR0 = 0;
                        try
                        {
                            // R0 must be an integer string. Convert.ToInt32 throws on "10000.5" or
                            // an empty field, and the catch leaves the box as it was. Values above
                            // 1000 are shown in thousands using double division: 10000 becomes
                            // "10k" and 4700 becomes "4.7k", while exactly 1000 stays "1000".
                            ntcR0 = Convert.ToInt32(split[(int)dataIndex3160.NTC_R0]);
                            if (ntcR0 > 1000)
                            {
                                ntcR0 = ntcR0 / 1000;
                                textBoxR0.Text = ntcR0.ToString() + "k";
                            }
                            else
                            {
                                textBoxR0.Text = ntcR0.ToString();
                            }
                        }
                        catch { }
                    }
                    if ((int)dataIndex3160.NTC_T0 < split.Length - 1)
                    {
                        textBoxt0.Text = split[(int)dataIndex3160.NTC_T0] + "℃";
                    }
                    if ((int)dataIndex3160.NTC_beta < split.Length - 1)
                    {
                        textBoxBeta.Text = split[(int)dataIndex3160.NTC_beta];
                    }
                    if ((int)dataIndex3160.PID_Kp < split.Length - 1)
                    {
                        textBoxKp.Text = split[(int)dataIndex3160.PID_Kp];
                    }
                    if ((int)dataIndex3160.PID_Ki < split.Length - 1)
                    {
                        textBoxKi.Text = split[(int)dataIndex3160.PID_Ki];
                    }
                    if ((int)dataIndex3160.PID_Kd < split.Length - 1)
                    {
                        textBoxKd.Text = split[(int)dataIndex3160.PID_Kd];
                    }

                    // _startup is also updated for the 3160, although only the 3161 branch reads
                    // it.
                    if ((int)dataIndex3160.Startup_enable < split.Length - 1)
                    {
                        if (split[(int)dataIndex3160.Startup_enable] == "1")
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

                    if ((int)dataIndex3160.TEC_Voltage < split.Length - 1)
                    {
                        labelTECVoltage.Content = split[(int)dataIndex3160.TEC_Voltage] + "V";
                    }

                    if ((int)dataIndex3160.PID_currentOutput < split.Length - 1)
                    {
                        //画图
                        try
                        {
                            // Stored only in PID. The UpdateData call below passes feedback,
                            // target and TEC current, not this value.
                            PID.output = Convert.ToDouble(split[(int)dataIndex3160.PID_currentOutput]);
                        }
                        catch { }
                    }

                    if ((int)dataIndex3160.RunTime < split.Length - 1)
                    {
                        // The counters start at zero, so a failed parse still reports "0d
                        // 00:00:00" instead of skipping the update.
                        ulong seconds = 0;
                        ulong minutes = 0;
                        ulong hours = 0;
                        ulong days = 0;
                        try
                        {
                            // RunTime is in milliseconds, and integer division truncates it to
                            // whole seconds. For 90061000 ms, time is 90061 s, so days is 1 and
                            // the remainder 3661 gives 1 hour, 1 minute and 1 second, shown as "1d
                            // 01:01:01". A negative or non-numeric field throws and leaves all
                            // four counters at zero.
                            ulong time = Convert.ToUInt64(split[(int)dataIndex3160.RunTime])/1000; //ms
                            days = time / (3600 * 24);
                            ulong hoursReserved = time % (3600 * 24);
                            hours = hoursReserved / 3600;
                            minutes = (hoursReserved) % 3600 / 60;
                            seconds = (hoursReserved) % 3600 % 60;
                        }
                        catch { }
                        // "D2" pads hours, minutes and seconds to two digits; days are not padded.
                        _parentWindow.serialPortWindow.SetRunTime(days.ToString() + "d " + hours.ToString("D2") + ":" + minutes.ToString("D2") + ":" + seconds.ToString("D2"));
                    }
                    if ((int)dataIndex3160.PCB_Temperature < split.Length - 1)
                    {
                        // The PCB temperature string is passed on without parsing.
                        _parentWindow.serialPortWindow.SetTemperature(split[(int)dataIndex3160.PCB_Temperature]);
                    }
                    if ((int)dataIndex3160.TAG < split.Length - 1)
                    {
                        // An empty TAG adds nothing. Otherwise the tag is wrapped in arrows after
                        // the product name set at the top of this branch.
                        if (split[(int)dataIndex3160.TAG] != "")
                        {
                            groupBox3160_1.Header += " --->[";
                            groupBox3160_1.Header += split[(int)dataIndex3160.TAG];
                            groupBox3160_1.Header += "]<---";
                        }
                    }

                    if ((int)dataIndex3160.PCB_TemperatureAlarm < split.Length - 1)
                    {
                        // Only "1" counts as an alarm. The warning appears on the 21st counted
                        // alarm frame, since the check is count > 20. At one query per 100 ms tick
                        // that takes at least about two seconds of alarms.
                        if (split[(int)dataIndex3160.PCB_TemperatureAlarm] == "1")
                        {
                            temperatureAlarmCnt++;
                            if (temperatureAlarmCnt > 20)
                            {
                                // _isBusy is raised around the modal MessageBox, so ticks that
                                // fire while it is open skip polling. The temperature colour is
                                // set to red first, so it is already visible behind the box.
                                _isBusy = true;
                                _parentWindow.serialPortWindow.TemperatureColor = Color.FromRgb(255, 0, 0);
                                MessageBox.Show("驱动板温度过高, 已关闭TEC，请检查驱动板状态!");
                                _isBusy = false;
                                temperatureAlarmCnt = 0;
                            }
                        }
                        else
                        {
                            // Red serves as the alarm marker. Only an exact red is cleared, so a
                            // different colour set by other code is left as it is.
                            if (_parentWindow.serialPortWindow.TemperatureColor == Color.FromRgb(255, 0, 0))
                            {
                                _parentWindow.serialPortWindow.TemperatureColor = Colors.Transparent;
                            }
                        }
                    }
                }
                else if (currentProduct == "3161")
                {
                    // The 3161 layout carries LD fields, so the LD controls are enabled first. The
                    // startup ones are then set again according to _startup.
                    groupBox3160_1.Header = "16A泵浦+16A TEC驱动器(3161)";
                    textBoxLD1CurrentMax.IsEnabled = true;
                    textBoxLD1VoltageMax.IsEnabled = true;
                    textBoxLD1CurrentSet.IsEnabled = true;
                    textBoxLD1H.IsEnabled = true;
                    textBoxLD1L.IsEnabled = true;
                    textBoxLD1T.IsEnabled = true;
                    textBoxOut1.IsEnabled = true;

                    buttonLD1CurrentMax.IsEnabled = true;
                    buttonLD1VoltageMax.IsEnabled = true;
                    buttonLD1CurrentSet.IsEnabled = true;
                    buttonLD1H.IsEnabled = true;
                    buttonLD1L.IsEnabled = true;
                    buttonLD1T.IsEnabled = true;
                    buttonOpenLD1.IsEnabled = true;
                    buttonOut1.IsEnabled = true;

                    // At this point _startup still holds the value from the previous frame,
                    // because this frame's Startup_enable field is read further down. A change
                    // therefore reaches these controls one frame later.
                    if (_startup)
                    {
                        textBoxLD1H.IsEnabled = true;
                        textBoxLD1L.IsEnabled = true;
                        textBoxLD1T.IsEnabled = true;

                        buttonLD1H.IsEnabled = true;
                        buttonLD1L.IsEnabled = true;
                        buttonLD1T.IsEnabled = true;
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
                        buttonOpenStartupSoft.IsEnabled = false;
                    }

                    if ((int)dataIndex3161.LD_state < split.Length - 1)
                    {
                        // buttonOpenLD1_Click compares this caption, just as the TEC button does.
                        if (split[(int)dataIndex3161.LD_state] == "1")
                        {
                            buttonOpenLD1.Content = "停止LD";
                            buttonOpenLD1.Background = new SolidColorBrush(System.Windows.Media.Colors.YellowGreen);
                        }
                        else
                        {
                            buttonOpenLD1.Content = "启动LD";
                            buttonOpenLD1.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
                        }
                    }

                    if ((int)dataIndex3161.LD_current < split.Length - 1)
                    {
                        labelLD1Current.Content = split[(int)dataIndex3161.LD_current] + "A";
                    }

                    if ((int)dataIndex3161.LD_voltageLimit < split.Length - 1)
                    {
                        textBoxLD1VoltageMax.Text = split[(int)dataIndex3161.LD_voltageLimit] + "V";
                    }

                    if ((int)dataIndex3161.LD_currentLimit < split.Length - 1)
                    {
                        textBoxLD1CurrentMax.Text = split[(int)dataIndex3161.LD_currentLimit] + "A";
                    }
                    if ((int)dataIndex3161.LD_currentSet < split.Length - 1)
                    {
                        textBoxLD1CurrentSet.Text = split[(int)dataIndex3161.LD_currentSet] + "A";
                    }


                    // Same handling as in the 3160 branch, but every index comes from
                    // dataIndex3161. TEC_state is 11 here instead of 6, so the frame needs at
                    // least 13 elements.
                    if ((int)dataIndex3161.TEC_state < split.Length - 1)
                    {
                        if (split[(int)dataIndex3161.TEC_state] == "1")
                        {
                            buttonOpenTEC.Content = "停止TEC";
                            buttonOpenTEC.Background = new SolidColorBrush(System.Windows.Media.Colors.YellowGreen);
                        }
                        else
                        {
                            buttonOpenTEC.Content = "启动TEC";
                            buttonOpenTEC.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
                        }
                    }

                    if ((int)dataIndex3161.PID_temperatureFeedback < split.Length - 1)
                    {
                        labelTECTemperature.Content = split[(int)dataIndex3161.PID_temperatureFeedback] + "℃";
                        //画图
                        try
                        {
                            PID.feedback = Convert.ToDouble(split[(int)dataIndex3161.PID_temperatureFeedback]);
                        }
                        catch { }
                    }
                    if ((int)dataIndex3161.PID_temperatureSet < split.Length - 1)
                    {
                        textBoxTemperatureSet.Text = split[(int)dataIndex3161.PID_temperatureSet] + "℃";
                        //画图
                        try
                        {
                            PID.target = Convert.ToDouble(split[(int)dataIndex3161.PID_temperatureSet]);
                        }
                        catch { }
                    }
                    if ((int)dataIndex3161.TEC_coolVoltageLimit < split.Length - 1)
                    {
                        // The unit suffixes are kept in the text, as in the 3160 branch, and the
                        // limit buttons send them as they stand.
                        textBoxTECCoolVoltageMax.Text = split[(int)dataIndex3161.TEC_coolVoltageLimit] + "V";
                    }
                    if ((int)dataIndex3161.TEC_coolCurrentLimit < split.Length - 1)
                    {
                        textBoxTECCoolCurrentMax.Text = split[(int)dataIndex3161.TEC_coolCurrentLimit] + "A";
                    }
                    if ((int)dataIndex3161.TEC_heatVoltageLimit < split.Length - 1)
                    {
                        textBoxTECHeatVoltageMax.Text = split[(int)dataIndex3161.TEC_heatVoltageLimit] + "V";
                    }
                    if ((int)dataIndex3161.TEC_heatCurrentLimit < split.Length - 1)
                    {
                        textBoxTECHeatCurrentMax.Text = split[(int)dataIndex3161.TEC_heatCurrentLimit] + "A";
                    }
                    if ((int)dataIndex3161.TEC_current < split.Length - 1)
                    {
                        labelTECCurrent.Content = split[(int)dataIndex3161.TEC_current] + "A";
                        //画图
                        try
                        {
                            PID.TEC_current = Convert.ToDouble(split[(int)dataIndex3161.TEC_current]);
                        }
                        catch { }
                    }
                    if ((int)dataIndex3161.NTC_R0 < split.Length - 1)
                    {
                        double ntcR0 = 0;
                        try
                        {
                            // Same integer-only R0 handling as in the 3160 branch: 4700 shows as
                            // "4.7k" and a decimal string leaves the box unchanged.
                            ntcR0 = Convert.ToInt32(split[(int)dataIndex3161.NTC_R0]);
                            if (ntcR0 > 1000)
                            {
                                ntcR0 = ntcR0 / 1000;
                                textBoxR0.Text = ntcR0.ToString() + "k";
                            }
                            else
                            {
                                textBoxR0.Text = ntcR0.ToString();
                            }
                        }
                        catch { }
                    }
                    if ((int)dataIndex3161.NTC_T0 < split.Length - 1)
                    {
                        textBoxt0.Text = split[(int)dataIndex3161.NTC_T0] + "℃";
                    }
                    if ((int)dataIndex3161.NTC_beta < split.Length - 1)
                    {
                        textBoxBeta.Text = split[(int)dataIndex3161.NTC_beta];
                    }
                    if ((int)dataIndex3161.PID_Kp < split.Length - 1)
                    {
                        textBoxKp.Text = split[(int)dataIndex3161.PID_Kp];
                    }
                    if ((int)dataIndex3161.PID_Ki < split.Length - 1)
                    {
                        textBoxKi.Text = split[(int)dataIndex3161.PID_Ki];
                    }
                    if ((int)dataIndex3161.PID_Kd < split.Length - 1)
                    {
                        textBoxKd.Text = split[(int)dataIndex3161.PID_Kd];
                    }

                    // The value set here feeds the startup-control step at the top of this branch
                    // on the next frame.
                    if ((int)dataIndex3161.Startup_enable < split.Length - 1)
                    {
                        if (split[(int)dataIndex3161.Startup_enable] == "1")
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
                    // Startup currents get an "A" suffix and the hold time an "s". Of their
                    // buttons, only buttonLD1T_Click strips its suffix before sending.
                    if ((int)dataIndex3161.Startup_LD1H < split.Length - 1)
                    {
                        textBoxLD1H.Text = split[(int)dataIndex3161.Startup_LD1H] + "A";
                    }
                    if ((int)dataIndex3161.Startup_LD1L < split.Length - 1)
                    {
                        textBoxLD1L.Text = split[(int)dataIndex3161.Startup_LD1L] + "A";
                    }
                    if ((int)dataIndex3161.Startup_LD1T < split.Length - 1)
                    {
                        textBoxLD1T.Text = split[(int)dataIndex3161.Startup_LD1T] + "s";
                    }
                    if ((int)dataIndex3161.LD_Voltage < split.Length - 1)
                    {
                        labelLD1Voltage.Content = split[(int)dataIndex3161.LD_Voltage] + "V";
                    }
                    if ((int)dataIndex3161.TEC_Voltage < split.Length - 1)
                    {
                        labelTECVoltage.Content = split[(int)dataIndex3161.TEC_Voltage] + "V";
                    }
                    if ((int)dataIndex3161.PID_currentOutput < split.Length - 1)
                    {
                        //画图
                        try
                        {
                            PID.output = Convert.ToDouble(split[(int)dataIndex3161.PID_currentOutput]);
                        }
                        catch { }
                    }
                    if ((int)dataIndex3161.RunTime < split.Length - 1)
                    {
                        ulong seconds = 0;
                        ulong minutes = 0;
                        ulong hours = 0;
                        ulong days = 0;
                        try
                        {
                            // Same millisecond-to-days conversion as in the 3160 branch.
                            ulong time = Convert.ToUInt64(split[(int)dataIndex3161.RunTime]) / 1000; //ms
                            days = time / (3600 * 24);
                            ulong hoursReserved = time % (3600 * 24);
                            hours = hoursReserved / 3600;
                            minutes = (hoursReserved) % 3600 / 60;
                            seconds = (hoursReserved) % 3600 % 60;
                        }
                        catch { }
                        _parentWindow.serialPortWindow.SetRunTime(days.ToString() + "d " + hours.ToString("D2") + ":" + minutes.ToString("D2") + ":" + seconds.ToString("D2"));
                    }
                    if ((int)dataIndex3161.Out_LD1_current < split.Length - 1)
                    {
                        // Fills the threshold box whose button sends
                        // EXTern:ENable:THreshold:LD1:Curr with the "A" still attached.
                        textBoxOut1.Text = split[(int)dataIndex3161.Out_LD1_current] + "A";
                    }
                    if ((int)dataIndex3161.PCB_Temperature < split.Length - 1)
                    {
                        _parentWindow.serialPortWindow.SetTemperature(split[(int)dataIndex3161.PCB_Temperature]);
                    }
                    if ((int)dataIndex3161.TAG < split.Length - 1)
                    {
                        if (split[(int)dataIndex3161.TAG] != "")
                        {
                            groupBox3160_1.Header += " --->[";
                            groupBox3160_1.Header += split[(int)dataIndex3161.TAG];
                            groupBox3160_1.Header += "]<---";
                        }
                    }
                    if ((int)dataIndex3161.Startup_isSoft < split.Length - 1)
                    {
                        // The soft-start flag relabels the three startup boxes. When it is on they
                        // read as target current, step current and step interval; when it is off
                        // they read LD1-H, LD1-L and LD1-T. Only the labels change; the same three
                        // commands are sent either way.
                        if (split[(int)dataIndex3161.Startup_isSoft] == "1")
                        {
                            buttonOpenStartupSoft.Content = "关闭软启动";
                            buttonOpenStartupSoft.Background = new SolidColorBrush(System.Windows.Media.Colors.YellowGreen);
                            labelLD1H.Content = "目标电流:";
                            labelLD1L.Content = "步进电流:";
                            labelLD1T.Content = "步进间隔:";
                        }
                        else
                        {
                            buttonOpenStartupSoft.Content = "打开软启动";
                            buttonOpenStartupSoft.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
                            labelLD1H.Content = "LD1-H:";
                            labelLD1L.Content = "LD1-L:";
                            labelLD1T.Content = "LD1-T:";
                        }
                    }
                    if ((int)dataIndex3161.PCB_TemperatureAlarm < split.Length - 1)
                    {
                        // Same alarm counting as in the 3160 branch, using the same counter, so
                        // alarm frames from either product add to one total.
                        if (split[(int)dataIndex3161.PCB_TemperatureAlarm] == "1")
                        {
                            temperatureAlarmCnt++;
                            if (temperatureAlarmCnt > 20)
                            {
                                _isBusy = true;
                                _parentWindow.serialPortWindow.TemperatureColor = Color.FromRgb(255, 0, 0);
                                MessageBox.Show("驱动板温度过高, 已关闭LD和TEC，请检查驱动板状态!");
                                _isBusy = false;
                                temperatureAlarmCnt = 0; 
                            }
                        }
                        else
                        {
                            if (_parentWindow.serialPortWindow.TemperatureColor == Color.FromRgb(255, 0, 0))
                            {
                                _parentWindow.serialPortWindow.TemperatureColor = Colors.Transparent;
                            }
                        }
                    }
                }
                
                // Runs for every answered query whatever the product, so the chart receives the
                // last stored values even when this frame failed to supply them.
                try
                {
                    // IsLoaded is false once the chart window has been closed, so a closed chart
                    // is skipped until the button builds a new one.
                    if (_windowWave != null && _windowWave.IsLoaded)
                    {
                        _windowWave.UpdateData(PID.feedback, PID.target, PID.TEC_current);
                    }
                }
                catch(Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }

            // Clearing _cmd marks the query as answered, so the next idle tick sends a new query
            // instead of reporting the board offline.
            _cmd = "";
            _parentWindow.serialPortWindow.SetBusy(false);
        }

        /// <summary>
        /// A value struct held in a field, so assignments such as PID.feedback = ... write straight
        /// into the page's own copy.
        /// </summary>
        private struct PID_t
        {
            public double target;
            public double output;
            public double feedback;
            public double TEC_current;
        }
        #region System

        /// <summary>
        /// Each tick either sends a query or, when one is still waiting or the port is closed,
        /// clears it and reports offline. A board that stops answering therefore alternates between
        /// a query tick and an offline tick, retrying every 200 ms.
        /// </summary>
        private void timerQuery_Tick(object sender, EventArgs e)
        {
            try
            {
                // Nothing happens while the serial window is busy, in debug mode or in send mode,
                // or while this page is paused. _cmd keeps its value through these skipped ticks,
                // so the offline check waits as well.
                if (_parentWindow.serialPortWindow.IsBusy ||
                    _parentWindow.serialPortWindow.IsDebug ||
                    _parentWindow.serialPortWindow.IsSend ||
                    _isBusy)
                {
                    return;
                }

                if (_cmd == "" && _parentWindow.serialPortWindow.GetIsOpen())
                {
                    _cmd = "Query:All?";
                    Send(_cmd);
                    // Online is reported as soon as the query goes out, before any reply arrives.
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
                // An exception stops polling until StartTimerQuery runs again, for example on the
                // next Page_Loaded.
                StopTimerQuery();
                MessageBox.Show("[3160/3161 timerQuery_Tick] " + ex.Message);
            }
        }

        private void Init_Timer()
        {
            timerQuery.Interval = TimeSpan.FromMilliseconds(100);
            timerQuery.Tick += timerQuery_Tick;

            // The timer is only configured here. StopTimerQuery keeps it off until Page_Loaded
            // starts it.
            StopTimerQuery();
        }

        public void StartTimerQuery()
        {
            // Start and stop are queued on the page's Dispatcher with BeginInvoke, so they can be
            // called from any thread but take effect later, in call order. Start is skipped when
            // the timer is already running.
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
                // Queued like the start call, so a stop issued just after a start still runs after
                // it.
                timerQuery.Stop();
            }));
        }

        #endregion

        /// <summary>
        /// Send is used only for the polling query; every button command goes through SendCmd.
        /// </summary>
        private void Send(string cmd)
        {
            _parentWindow.serialPortWindow.Send(cmd);
        }

        private void SendCmd(string cmd)
        {
            _parentWindow.serialPortWindow.SendCmd(cmd);
        }

        private void textBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Setting the local flag and stopping the timer keeps the next frame from overwriting
            // the value being typed into the box.
            _isBusy = true;
            StopTimerQuery();
            _parentWindow.serialPortWindow.textBoxInfo.AppendText("Setting...\r\n");
        }

        private void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clears the pause, then blocks the UI thread for 100 ms before restarting the timer.
            // The restart itself is queued, so the first tick comes at least one interval after
            // that.
            _isBusy = false;
            Thread.Sleep(100);
            StartTimerQuery();
        }

        private void buttonRestart_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("STARTup:RESTart");
        }

        private void buttonOpenStartup_Click(object sender, RoutedEventArgs e)
        {
            // Communication writes this caption from the Startup_enable field, and the caption
            // decides which command is sent. The click does not change the caption itself; a later
            // frame reporting the new state does.
            if(buttonOpenStartup.Content.ToString() == "打开自启动")
            {
                SendCmd("STARTup:ENABle 1");
            }
            else
            {
                SendCmd("STARTup:ENABle 0");
            }
        }

        private void buttonOpenLD1_Click(object sender, RoutedEventArgs e)
        {
            // A caption-driven toggle like the startup button. The caption stays as it is until
            // the next frame reports the LD state.
            if (buttonOpenLD1.Content.ToString() == "启动LD")
            {
                SendCmd("OUTPut:STATe:LD 1");
            }
            else
            {
                SendCmd("OUTPut:STATe:LD 0");
            }
        }

        private void buttonLD1VoltageMax_Click(object sender, RoutedEventArgs e)
        {
            // Sends the box text as it stands, including the "V" that Communication appended.
            SendCmd("LD:LIMit:VOLTage " + textBoxLD1VoltageMax.Text);
        }

        private void buttonLD1CurrentMax_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("LD:LIMit:CURRent " + textBoxLD1CurrentMax.Text);
        }

        private void buttonLD1CurrentSet_Click(object sender, RoutedEventArgs e)
        {
            // The set current also keeps its "A" suffix from the frame, so "5A" is sent as
            // "LD:CURRent 5A".
            SendCmd("LD:CURRent " + textBoxLD1CurrentSet.Text);
        }

        private void buttonLD1H_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("STARTup:LD:HIGHcurrent " + textBoxLD1H.Text);
        }

        private void buttonLD1L_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("STARTup:LD:LOWcurrent " + textBoxLD1L.Text);
        }

        private void buttonLD1T_Click(object sender, RoutedEventArgs e)
        {
            // The hold time is shown with an "s" suffix, which Replace removes, so "3s" is sent as
            // "STARTup:LD:HOLDTime 3".
            SendCmd("STARTup:LD:HOLDTime " + textBoxLD1T.Text.Replace("s", ""));
        }

        private void buttonTemperatureSet_Click(object sender, RoutedEventArgs e)
        {
            // Removes the ℃ added for display, so "25.0℃" becomes "TEC:PID:SETpoint 25.0".
            SendCmd("TEC:PID:SETpoint " + textBoxTemperatureSet.Text.Replace("℃", ""));
        }

        private void buttonTECCoolVoltageMax_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("TEC:LIMit:COOL:VOLTage " + textBoxTECCoolVoltageMax.Text);
        }

        private void buttonTECCoolCurrentMax_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("TEC:LIMit:COOL:CURRent " + textBoxTECCoolCurrentMax.Text);
        }

        private void buttonTECHeatVoltageMax_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("TEC:LIMit:HEAT:VOLTage " + textBoxTECHeatVoltageMax.Text);
        }

        private void buttonTECHeatCurrentMax_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("TEC:LIMit:HEAT:CURRent " + textBoxTECHeatCurrentMax.Text);
        }

        private void buttonBeta_Click(object sender, RoutedEventArgs e)
        {
            // Beta is displayed without a suffix, so it is sent exactly as shown.
            SendCmd("TEC:NTC:Beta " + textBoxBeta.Text);
        }

        private void buttont0_Click(object sender, RoutedEventArgs e)
        {
            // Removes the ℃ that was added when T0 was displayed.
            SendCmd("TEC:NTC:T0 " + textBoxt0.Text.Replace("℃", ""));
        }

        private void buttonR0_Click(object sender, RoutedEventArgs e)
        {
            // This reverses the "k" display, so "10k" is sent as 10000 and "4.7k" as 4700.
            SendCmd(Window2151_M.NtcR0Command(textBoxR0.Text));
        }

        private void buttonKp_Click(object sender, RoutedEventArgs e)
        {
            // PID gains are displayed without a suffix and sent as typed.
            SendCmd("TEC:PID:KP " + textBoxKp.Text);
        }

        private void buttonKi_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("TEC:PID:KI " + textBoxKi.Text);
        }

        private void buttonKd_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("TEC:PID:KD " + textBoxKd.Text);
        }

        private void buttonDrawChart_Click(object sender, RoutedEventArgs e)
        {
            // A closed WPF window cannot be shown again, so a new one is built whenever the old
            // one is gone. Setting Owner keeps it above the main window and ties its lifetime to
            // that window.
            if(_windowWave == null || !_windowWave.IsLoaded)
            {
                _windowWave = new WindowWave(_parentWindow);
                _windowWave.Owner = _parentWindow;
            }

            _windowWave.Show();
        }

        private void buttonOpenTEC_Click(object sender, RoutedEventArgs e)
        {
            // Communication sets the caption "启动TEC" whenever TEC_state is not "1", so that
            // caption sends the switch-on command.
            if (buttonOpenTEC.Content.ToString() == "启动TEC")
            {
                SendCmd("OUTPut:STATe:TEC 1");
            }
            else
            {
                SendCmd("OUTPut:STATe:TEC 0");
            }
        }

        private void buttonOut1_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("EXTern:ENable:THreshold:LD1:Curr " + textBoxOut1.Text);
        }

        private void buttonOpenStartupSoft_Click(object sender, RoutedEventArgs e)
        {
            // The caption set from Startup_isSoft decides which command is sent.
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
            // Polling runs only while the page is loaded; Page_Unloaded stops it.
            StartTimerQuery();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            StopTimerQuery();
        }
    }
}
