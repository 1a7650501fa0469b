/*
 * Runs a channel-switching page for an eight-channel serial device: it probes each channel, shows
 * the product found there, and opens a per-channel window that hosts the matching product page.
 * The detect button starts a 100 ms timer that alternates between selecting a channel and sending
 * "*IDN?" through the parent's serial-port window. Communication with "SetProduct" writes the
 * product into that channel's text box and enables its button. Clicking a channel button replaces
 * any open Window9999Base, points its frame at the shared product page and selects that channel.
 * "DataProcess" input is then forwarded to that page, and _isBusy keeps the sweep, the buttons and
 * the forwarding from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace velbenix
{
    /// <summary>
    /// window9999.xaml 的交互逻辑
    /// </summary>
    public partial class Window9999 : Page, InterfaceCommunication 
    {
        /// <summary>
        /// True from the CH0 step of a detection sweep until the sweep's final tick. While it is
        /// set, channel buttons do nothing and DataProcess input is dropped.
        /// </summary>
        bool _isBusy = false;
        /// <summary>
        /// Set only by CaseWhichForm after a known product has been navigated to. DataProcess uses
        /// it to choose the target page.
        /// </summary>
        string _currentProduct;
        /// <summary>
        /// The next sweep step, "CH0" to "CH8". An empty string means the sweep has finished, and
        /// the next selecting tick stops the timer.
        /// </summary>
        string _detectCH = "";
        /// <summary>
        /// The channel parsed from the last Communication call. It is 8 when the data carries no
        /// "CHn-" marker.
        /// </summary>
        int _toWho;
        MainWindow _parentWindow;
        /// <summary>
        /// Replaced on every channel-button click. If the product is unknown, it is left holding a
        /// window that was never shown, so IsLoaded is false and DataProcess ignores input.
        /// </summary>
        public Window9999Base _windowInstance;
        System.Windows.Threading.DispatcherTimer timerDetect = new System.Windows.Threading.DispatcherTimer();

        public int ToWho { get => _toWho; set => _toWho = value; }

        public Window9999(MainWindow parent)
        {
            InitializeComponent();
            _parentWindow = parent;
            Init_Timer();
        }

        /// <summary>
        /// Splits a channel marker off the data and then acts on cmd: "SetProduct" updates one
        /// channel's row, and "DataProcess" passes data to the open product page. Any other cmd
        /// only updates _toWho.
        /// </summary>
        public void Communication(string cmd, string data, string currentProduct, List<byte> input)
        {
            // The test is Contains, not a prefix match, so the marker may appear anywhere. The
            // channels are tested from CH0 upward and the first match wins, so data holding both
            // "CH1-" and "CH3-" sets channel 1. Replace removes every copy of that marker but
            // leaves any other channel's marker in place.
            if (data.Contains("CH0-"))
            {
                _toWho = 0;//用来标记通讯指令对应的通道目标
                data = data.Replace("CH0-", "");
            }
            else if (data.Contains("CH1-"))
            {
                _toWho = 1;
                data = data.Replace("CH1-", "");
            }
            else if (data.Contains("CH2-"))
            {
                _toWho = 2;
                data = data.Replace("CH2-", "");
            }
            else if (data.Contains("CH3-"))
            {
                _toWho = 3;
                data = data.Replace("CH3-", "");
            }
            else if (data.Contains("CH4-"))
            {
                _toWho = 4;
                data = data.Replace("CH4-", "");
            }
            else if (data.Contains("CH5-"))
            {
                _toWho = 5;
                data = data.Replace("CH5-", "");
            }
            else if (data.Contains("CH6-"))
            {
                _toWho = 6;
                data = data.Replace("CH6-", "");
            }
            else if (data.Contains("CH7-"))
            {
                _toWho = 7;
                data = data.Replace("CH7-", "");
            }
            else
            {
                _toWho = 8;
            }

            // The tests run in order, so "2151A" and "2151M" must be checked before the bare
            // "2151". A reply containing "2151B" is shown as "2151". If nothing matches, prod
            // stays empty, which clears the row and disables its button.
            if (cmd == "SetProduct")
            {
                string prod = "";
                if (data.Contains("2151A"))
                {
                    prod = "2151A";
                }
                else if (data.Contains("2151M"))
                {
                    prod = "2151M";
                }
                else if (data.Contains("2151B"))
                {
                    prod = "2151";
                }
                else if (data.Contains("2151"))
                {
                    prod = "2151";
                }
                else if (data.Contains("2152"))
                {
                    prod = "2152";
                }
                else if (data.Contains("3160"))
                {
                    prod = "3160";
                }
                else if (data.Contains("3161"))
                {
                    prod = "3161";
                }
                else if (data.Contains("3162"))
                {
                    prod = "3162";
                }
                else if (data.Contains("9998"))
                {
                    prod = "9998";
                }
                else if (data.Contains("8001A"))
                {
                    prod = "8001A";
                }
                else if (data.Contains("8010"))
                {
                    prod = "8010";
                }
                


                // With _toWho 8 (no marker), no row is touched.
                switch (_toWho)
                {
                    case 0:
                        textBoxCH0.Text = prod;
                        if (textBoxCH0.Text != "")
                        {
                            buttonCH0.IsEnabled = true;
                        }
                        else
                        {
                            buttonCH0.IsEnabled = false;
                        }
                        break;
                    case 1:
                        textBoxCH1.Text = prod;
                        if (textBoxCH1.Text != "")
                        {
                            buttonCH1.IsEnabled = true;
                        }
                        else
                        {
                            buttonCH1.IsEnabled = false;
                        }
                        break;
                    case 2:
                        textBoxCH2.Text = prod;
                        if (textBoxCH2.Text != "")
                        {
                            buttonCH2.IsEnabled = true;
                        }
                        else
                        {
                            buttonCH2.IsEnabled = false;
                        }
                        break;
                    case 3:
                        textBoxCH3.Text = prod;
                        if (textBoxCH3.Text != "")
                        {
                            buttonCH3.IsEnabled = true;
                        }
                        else
                        {
                            buttonCH3.IsEnabled = false;
                        }
                        break;
                    case 4:
                        textBoxCH4.Text = prod;
                        if (textBoxCH4.Text != "")
                        {
                            buttonCH4.IsEnabled = true;
                        }
                        else
                        {
                            buttonCH4.IsEnabled = false;
                        }
                        break;
                    case 5:
                        textBoxCH5.Text = prod;
                        if (textBoxCH5.Text != "")
                        {
                            buttonCH5.IsEnabled = true;
                        }
                        else
                        {
                            buttonCH5.IsEnabled = false;
                        }
                        break;
                    case 6:
                        textBoxCH6.Text = prod;
                        if (textBoxCH6.Text != "")
                        {
                            buttonCH6.IsEnabled = true;
                        }
                        else
                        {
                            buttonCH6.IsEnabled = false;
                        }
                        break;
                    case 7:
                        textBoxCH7.Text = prod;
                        if (textBoxCH7.Text != "")
                        {
                            buttonCH7.IsEnabled = true;
                        }
                        else
                        {
                            buttonCH7.IsEnabled = false;
                        }
                        break;
                    default:
                        break;
                }
            }
            else if(cmd== "DataProcess")
            {
                // Input is dropped when no channel window is open or a sweep is in progress. This
                // keeps *IDN? replies from reaching a product page.
                if (_windowInstance == null ||_windowInstance.IsLoaded == false || _isBusy)
                {
                    return;
                }
                // The product pages are shared instances held by the serial-port window. 2151,
                // 2151M and 2151B all go to the same page, with the model string passed along.
                switch (_currentProduct)
                {
                    case "2151":
                        _parentWindow.serialPortWindow._window2151_M.Communication(cmd, data, "2151", input);
                        break;
                    case "2151M":
                        _parentWindow.serialPortWindow._window2151_M.Communication(cmd, data, "2151M", input);
                        break;
                    case "2151A":
                        _parentWindow.serialPortWindow._window2151A.Communication(cmd, data, "2151A", input);
                        break;
                    case "2151B":
                        _parentWindow.serialPortWindow._window2151_M.Communication(cmd, data, "2151", input);
                        break;
                    case "2152":
                        _parentWindow.serialPortWindow._window2152.Communication(cmd, data, "2152", input);
                        break;
                    case "3160":
                        _parentWindow.serialPortWindow._window3160_1.Communication(cmd, data, "3160", input);
                        break;
                    case "3161":
                        _parentWindow.serialPortWindow._window3160_1.Communication(cmd, data, "3161", input);
                        break;
                    case "3162":
                        _parentWindow.serialPortWindow._window3162.Communication(cmd, data, "3162", input);
                        break;
                    case "9998":
                        _parentWindow.serialPortWindow._window9998.Communication(cmd, data, "9998", input);
                        break;
                    case "8001A":
                        _parentWindow.serialPortWindow._window8001A.Communication(cmd, data, "8001A", input);
                        break;
                    case "8010":
                        _parentWindow.serialPortWindow._window8010.Communication(cmd, data, "8010", input);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Only sets the interval and the handler here. The timer starts only when the detect
        /// button calls StartTimer.
        /// </summary>
        private void Init_Timer()
        {
            timerDetect.Interval = TimeSpan.FromMilliseconds(100);
            timerDetect.Tick += new EventHandler(timerDetect_Tick);
        }

        /// <summary>
        /// Posted with BeginInvoke so the timer is started on the page's dispatcher thread whatever
        /// thread calls this. The call returns before the timer has actually started.
        /// </summary>
        public void StartTimer()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!timerDetect.IsEnabled)
                {
                    timerDetect.Start();
                }
            }));
        }

        public void StopTimer()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (timerDetect.IsEnabled)
                {
                    timerDetect.Stop();
                }
            }));
        }

        /// <summary>
        /// Every command goes through the parent's serial-port window, and no send happens from
        /// this page directly.
        /// </summary>
        void SendCmd(string cmd)
        {
            _parentWindow.serialPortWindow.SendCmd(cmd);
        }

        /// <summary>
        /// Channel 8 is used by SelectNone, the "NONE" combo choice and the base window's close
        /// handler to deselect all channels.
        /// </summary>
        void SelectCOM(int input)
        {
            SendCmd("SelectCOM:" + input.ToString());
        }

        /// <summary>
        /// The sweep's phase. When false, the next tick selects a channel. When true, it queries
        /// the channel just selected.
        /// </summary>
        bool newDetectState = false;
        /// <summary>
        /// A tick is skipped whole, phase included, while the serial port is busy, in debug mode or
        /// sending, so the select/query pairing never slips. Trace: tick 1 selects CH0, tick 2
        /// sends *IDN?, and so on until tick 15 selects CH7 and tick 16 queries it. Tick 17 selects
        /// 8 and clears _detectCH, tick 18 sends nothing, and tick 19 stops the timer. The shortest
        /// full sweep is therefore 19 ticks, about 1.9 s.
        /// </summary>
        private void timerDetect_Tick(object sender, EventArgs e)
        {
            if (_parentWindow.serialPortWindow.IsBusy || _parentWindow.serialPortWindow.IsDebug || _parentWindow.serialPortWindow.IsSend)
            {
                return;
            }
            if (!newDetectState)
            {
                switch (_detectCH)
                {
                    case "CH0":
                        // Busy is set only at the start of a sweep and stays set until the default
                        // branch below.
                        _isBusy = true;
                        SelectCOM(0);
                        // Each channel's row is cleared before it is queried, so a channel that
                        // gives no reply stays empty with its button disabled.
                        textBoxCH0.Clear();
                        buttonCH0.IsEnabled = false;
                        _detectCH = "CH1";
                        break;
                    case "CH1":
                        SelectCOM(1);
                        textBoxCH1.Clear();
                        buttonCH1.IsEnabled = false;
                        _detectCH = "CH2";
                        break;
                    case "CH2":
                        SelectCOM(2);
                        textBoxCH2.Clear();
                        buttonCH2.IsEnabled = false;
                        _detectCH = "CH3";
                        break;
                    case "CH3":
                        SelectCOM(3);
                        textBoxCH3.Clear();
                        buttonCH3.IsEnabled = false;
                        _detectCH = "CH4";
                        break;
                    case "CH4":
                        SelectCOM(4);
                        textBoxCH4.Clear();
                        buttonCH4.IsEnabled = false;
                        _detectCH = "CH5";
                        break;
                    case "CH5":
                        SelectCOM(5);
                        textBoxCH5.Clear();
                        buttonCH5.IsEnabled = false;
                        _detectCH = "CH6";
                        break;
                    case "CH6":
                        SelectCOM(6);
                        textBoxCH6.Clear();
                        buttonCH6.IsEnabled = false;
                        _detectCH = "CH7";
                        break;
                    case "CH7":
                        SelectCOM(7);
                        textBoxCH7.Clear();
                        buttonCH7.IsEnabled = false;
                        _detectCH = "CH8";
                        break;
                    // This step deselects every channel and has no row to clear. The query tick
                    // after it sends nothing, because _detectCH is empty by then.
                    case "CH8":
                        SelectCOM(8);
                        _detectCH = "";
                        break;
                    default:
                        StopTimer();
                        // The return skips the phase toggle, so the flag stays true. A new sweep
                        // resets it in buttonDetect_Click.
                        _isBusy = false;
                        return;
                }
            }
            else
            {
                if (_detectCH != "")
                {
                    SendCmd("*IDN?");
                }
            }
            newDetectState = !newDetectState;
        }

        /// <summary>
        /// Ignored during a sweep. Closing the old window runs its Closing handler, which sends
        /// "SelectCOM:8". The 100 ms sleep blocks the UI thread before the new window is built and
        /// the chosen channel is selected.
        /// </summary>
        private void buttonCH_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (_isBusy)
            {
                return;
            }
            if (_windowInstance != null && _windowInstance.IsLoaded)
            {
                _windowInstance.Close();
                Thread.Sleep(100);
            }
            _windowInstance = new Window9999Base(_parentWindow);
            _windowInstance.Owner = _parentWindow;
            // The channel is taken from the clicked button's x:Name, so renaming a button in XAML
            // breaks this mapping silently.
            switch (btn.Name)
            {
                case "buttonCH0":
                    CaseWhichForm(textBoxCH0.Text, 0);
                    break;
                case "buttonCH1":
                    CaseWhichForm(textBoxCH1.Text, 1);
                    break;
                case "buttonCH2":
                    CaseWhichForm(textBoxCH2.Text, 2);
                    break;
                case "buttonCH3":
                    CaseWhichForm(textBoxCH3.Text, 3);
                    break;
                case "buttonCH4":
                    CaseWhichForm(textBoxCH4.Text, 4);
                    break;
                case "buttonCH5":
                    CaseWhichForm(textBoxCH5.Text, 5);
                    break;
                case "buttonCH6":
                    CaseWhichForm(textBoxCH6.Text, 6);
                    break;
                case "buttonCH7":
                    CaseWhichForm(textBoxCH7.Text, 7);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The product string comes from the row's text box. The frame must be navigated before the
        /// channel is selected and the window shown, in that order.
        /// </summary>
        void CaseWhichForm(string product, int index)
        {
            switch (product)
            {
                case "2151":
                    _windowInstance.frame.Navigate(_parentWindow.serialPortWindow._window2151_M);
                    break;
                case "2151M":
                    _windowInstance.frame.Navigate(_parentWindow.serialPortWindow._window2151_M);
                    break;
                case "2151A":
                    _windowInstance.frame.Navigate(_parentWindow.serialPortWindow._window2151A);
                    break;
                case "2151B":
                    _windowInstance.frame.Navigate(_parentWindow.serialPortWindow._window2151_M);
                    break;
                case "2152":
                    _windowInstance.frame.Navigate(_parentWindow.serialPortWindow._window2152);
                    break;
                case "3160":
                    _windowInstance.frame.Navigate(_parentWindow.serialPortWindow._window3160_1);
                    break;
                case "3161":
                    _windowInstance.frame.Navigate(_parentWindow.serialPortWindow._window3160_1);
                    break;
                case "3162":
                    _windowInstance.frame.Navigate(_parentWindow.serialPortWindow._window3162);
                    break;
                case "9998":
                    _windowInstance.frame.Navigate(_parentWindow.serialPortWindow._window9998);
                    break;
                case "8001A":
                    _windowInstance.frame.Navigate(_parentWindow.serialPortWindow._window8001A);
                    break;
                case "8010":
                    _windowInstance.frame.Navigate(_parentWindow.serialPortWindow._window8010);
                    break;
                // An unknown product shows a message and returns before _currentProduct, the
                // channel selection and Show are reached. The new window is kept but never
                // displayed.
                default:
                    MessageBox.Show("未知型号!");
                    return;
            }
            _currentProduct = product;
            SelectCOM(index);
            // For example, index 3 gives the title "CH3".
            _windowInstance.Title = "CH" + index.ToString();
            _windowInstance.Show();
        }

        /// <summary>
        /// Unlike a channel click, this runs even during a sweep. The sleep happens whether or not
        /// a window was closed.
        /// </summary>
        private void buttonReset_Click(object sender, RoutedEventArgs e)
        {
            if (_windowInstance != null && _windowInstance.IsLoaded)
            {
                _windowInstance.Close();
            }
            Thread.Sleep(100);
            SendCmd("RESET9999");
        }

        /// <summary>
        /// Does not check _isBusy, so pressing it during a sweep restarts from CH0. It resets the
        /// phase so that the first tick selects a channel.
        /// </summary>
        private void buttonDetect_Click(object sender, RoutedEventArgs e)
        {
            _detectCH = "CH0";
            newDetectState = false;
            StartTimer();
        }

        /// <summary>
        /// Deselects all channels and then blocks the UI thread for 200 ms before the caller's own
        /// command is sent.
        /// </summary>
        void SelectNone()
        {
            SelectCOM(8);
            Thread.Sleep(200);
        }

        private void buttonGetInfo_Click(object sender, RoutedEventArgs e)
        {
            SelectNone();
            SendCmd("Info?");
        }

        private void buttonBaudrate_Click(object sender, RoutedEventArgs e)
        {
            SelectNone();
            SendCmd("Baudrate " + textBoxBaudrate.Text);
        }

        /// <summary>
        /// Strips "CH" from the combo text, so "CH3" sends "SelectCOM: 3", with a space after the
        /// colon, unlike SelectCOM.
        /// </summary>
        private void buttonSelectCH_Click(object sender, RoutedEventArgs e)
        {
            if (comboBoxCH.Text == ("NONE"))
            {
                SelectCOM(8);
            }
            else
            {
                SendCmd("SelectCOM: " + comboBoxCH.Text.Replace("CH", ""));
            }
        }

        private void buttonSAFOFF_Click(object sender, RoutedEventArgs e)
        {
            SelectNone();
            SendCmd("Mode:TT 0");
        }

        private void buttonSAFON_Click(object sender, RoutedEventArgs e)
        {
            SelectNone();
            SendCmd("Mode:TT 1");
        }

        private void buttonSetTROFF_Click(object sender, RoutedEventArgs e)
        {
            SelectNone();
            SendCmd("Mode:TR 0");
        }

        private void buttonTRON_Click(object sender, RoutedEventArgs e)
        {
            SelectNone();
            SendCmd("Mode:TR 1");
        }

        private void buttonSetRelayOFF_Click(object sender, RoutedEventArgs e)
        {
            SelectNone();
            SendCmd("Relay 0");
        }

        private void buttonSetRelayON_Click(object sender, RoutedEventArgs e)
        {
            SelectNone();
            SendCmd("Relay 1");
        }

        /// <summary>
        /// Only fills the serial-port window's send box with the command prefix. The user types the
        /// value and sends it from there.
        /// </summary>
        private void buttonSetTH_Click(object sender, RoutedEventArgs e)
        {
            SelectNone();
            _parentWindow.serialPortWindow.textBoxSend.Text = "Temperature:TH ";
        }

        private void buttonSetTL_Click(object sender, RoutedEventArgs e)
        {
            SelectNone();
            _parentWindow.serialPortWindow.textBoxSend.Text = "Temperature:TL ";
        }

        /// <summary>
        /// Runs when this page is removed from its host.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            _parentWindow.serialPortWindow.GetIsOpen();
        }
    }
}
