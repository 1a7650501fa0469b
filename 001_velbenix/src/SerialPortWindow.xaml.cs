/*
 * A serial-port console page that lists COM devices, opens the chosen port at 115200 baud, logs
 * the traffic and routes replies to the page for the detected instrument. The DataReceived handler
 * runs on a port thread and gathers incoming bytes in a shared buffer. The first chunk of a burst
 * starts a 50 ms timer, whose tick drains the buffer, logs the text on the UI thread, tries to
 * recognise an identification reply and passes the data to the current product page through
 * InterfaceCommunication. Product pages are built once in the constructor and reused. Detection,
 * "##" commands typed in the send box and OpenFormDFU choose which page the main frame shows.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Management;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace velbenix
{
    /// <summary>
    /// SerialPortWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SerialPortWindow : Page
    {
        /// <summary>
        /// Code of the selected product, compared as text (for example, "DFU" turns detection off).
        /// It stays empty until a reply or a command sets it.
        /// </summary>
        private string _currentProduct = "";
        public string CurrentProduct
        {
            get { return _currentProduct; }
            set { _currentProduct = value; }
        }

        /// <summary>
        /// The page that gets the processed data and is shown in the main frame. It is null until a
        /// product is selected.
        /// </summary>
        Page currentWindow;

        /// <summary>
        /// True from the moment data arrives until the timer tick takes the buffer. Other code can
        /// also set it through SetBusy.
        /// </summary>
        private bool _busySerialPort = false;
        public bool IsBusy
        {
            get { return _busySerialPort; }
            set { _busySerialPort = value; }
        }

        private bool _busyDebug = false;
        public bool IsDebug
        {
            get { return _busyDebug; }
            set { _busyDebug = value; }
        }

        /// <summary>
        /// Set while SendCmd is waiting to write a command.
        /// </summary>
        private bool _isBusySend = false;
        public bool IsSend
        {
            get { return _isBusySend; }
            set { _isBusySend = value; }
        }

        /// <summary>
        /// Holds the bytes collected between timer ticks. Both the port's event thread and the
        /// timer thread use it, so each access takes a lock on it.
        /// </summary>
        private List<byte> buffer = new List<byte>();
        public System.IO.Ports.SerialPort serialPort = new System.IO.Ports.SerialPort();
        /// <summary>
        /// 50 ms interval: data that arrives within this window after the first chunk of a burst is
        /// handled as one block.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer(50);

        private MainWindow _parentWindow;
        public Window2151_M _window2151_M;
        public Window2151A _window2151A;
        public Window2152 _window2152;
        public Window3160_1 _window3160_1;
        public Window3162 _window3162;
        public Window3333 _window3333;
        public Window8001A _window8001A;
        public Window8010 _window8010;
        public Window9998 _window9998;
        public Window9999 _window9999;
        public WindowDFU _windowDFU;

        /// <summary>
        /// The port list is filled before the port is set up. Every product page is built here with
        /// the main window and kept, so each page holds its state across navigations.
        /// </summary>
        public SerialPortWindow(MainWindow parent)
        {
            InitializeComponent();

            GetCOMList();

            _parentWindow = parent;

            //串口波特率
            serialPort.BaudRate = 115200;

            //接收数据响应事件
            serialPort.DataReceived += new SerialDataReceivedEventHandler(serialPort_DataReceived);

            serialPort.Encoding = Encoding.GetEncoding("UTF-8");

            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Tick);

            //初始化窗口
            _window2151_M = new Window2151_M(_parentWindow);
            _window2151A = new Window2151A(_parentWindow);
            _window2152 = new Window2152(_parentWindow);
            _window3160_1 = new Window3160_1(_parentWindow);
            _window3162 = new Window3162(_parentWindow);
            _window3333 = new Window3333(_parentWindow);
            _window8001A = new Window8001A(_parentWindow);
            _window8010 = new Window8010(_parentWindow);
            _window9998 = new Window9998(_parentWindow);
            _window9999 = new Window9999(_parentWindow);
            _windowDFU = new WindowDFU(_parentWindow);
        }

        /// <summary>
        /// 获取所有串口
        /// </summary>
        private void GetCOMList()
        {
            // Asks WMI for every Plug and Play device and keeps those whose display name contains
            // "(COM", for example "USB Serial Device (COM3)". The combo box therefore shows full
            // device names rather than bare port names.
            comboboxSerialPort.Items.Clear();
            try
            {

                //使用SELECT * FROM Win32_PnPEntity来获取串口设备
                using (var searcher = new ManagementObjectSearcher("select * from Win32_PnPEntity"))
                {
                    var hardInfos = searcher.Get();
                    foreach (var hardInfo in hardInfos)
                    {
                        if (hardInfo.Properties["Name"].Value != null)
                        {
                            if (hardInfo.Properties["Name"].Value.ToString().Contains("(COM"))
                            {
                                comboboxSerialPort.Items.Add(hardInfo.Properties["Name"].Value.ToString());
                            }
                        }
                    }
                }

                // When no device matches, the list is empty and reading item 0 throws. The catch
                // below then closes the port and shows a placeholder entry instead.
                if (comboboxSerialPort.Items != null)
                    comboboxSerialPort.Text = comboboxSerialPort.Items[0].ToString();
            }
            catch
            {
                SerialPortClose();
                comboboxSerialPort.Items.Add("无可用串口设备");
                comboboxSerialPort.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Stops the timer, closes the port and clears the busy flag. The UI reset goes through the
        /// dispatcher because this method is also reached from the timer and port threads.
        /// </summary>
        private void SerialPortClose()
        {
            StopTimer();
            serialPort.Close();
            _busySerialPort = false;

            if (this.Dispatcher.CheckAccess())
            {
                // 如果调用线程已经是UI线程，直接执行代码
                CloseSerialPortUI();
            }
            else
            {
                // 如果不是UI线程，调用Dispatcher.Invoke方法来执行代码
                this.Dispatcher.Invoke(() =>
                {
                    CloseSerialPortUI();
                });
            }
        }

        private void CloseSerialPortUI()
        {
            this.buttonSerialPortOpenClose.Content = "打开串口";
            this.buttonSerialPortOpenClose.Background = new SolidColorBrush(Colors.White);
            comboboxSerialPort.IsEnabled = true;
            this.buttonProductDetect.IsEnabled = false;
        }

        /// <summary>
        /// Writes the command with CR LF at once, without logging it. Any write error closes the
        /// port.
        /// </summary>
        public void Send(string cmd)
        {
            try
            {
                serialPort.Write(cmd + "\r\n");
            }
            catch (Exception e)
            {
                SerialPortClose();
                MessageBox.Show("[Send] " + e.Message);
            }
        }

        /// <summary>
        /// Waits 100 ms, throws away whatever is still unread in the port, logs the command with a
        /// timestamp and writes it with CR LF. Being async void, it returns to the caller at the
        /// delay, so the write happens after the caller has moved on. A failure closes the port and
        /// shows a message.
        /// </summary>
        public async void SendCmd(string cmd)
        {
            try
            {
                _isBusySend = true;
                await Task.Delay(100);
                serialPort.ReadExisting();
                textBoxInfo.AppendText(DateTime.Now.ToString("[HH:mm:ss:fff]-> ") + cmd + "\r\n");
                serialPort.Write(cmd + "\r\n");
                _isBusySend = false;
            }
            catch (Exception ex)
            {
                SerialPortClose();
                MessageBox.Show("[SendCmd] " + ex.Message);
            }
        }

        /// <summary>
        /// Start and stop are both queued on the UI thread. Start is skipped while the timer is
        /// already running, so later chunks of the same burst do not extend the 50 ms window.
        /// </summary>
        private void StartTimer()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (timer.Enabled == false)
                {
                    timer.Start();
                }
            }));
        }

        private void StopTimer()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                timer.Stop();
            }));
        }

        /// <summary>
        /// 串口有数据接收到响应这个事件
        /// </summary>
        private void serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Runs on a port thread. The timer is started before the read, so the tick comes about
            // 50 ms after the first chunk, and each chunk read before then goes into the same
            // buffer.
            StartTimer();
            int num = serialPort.BytesToRead;

            //串口接收到有数据时读取
            if (num > 0)
            {
                byte[] input = new byte[num];
                serialPort.Read(input, 0, num);
                lock (buffer)
                {
                    buffer.AddRange(input);
                }
            }
            _busySerialPort = true;
        }

        /// <summary>
        /// Runs on a timer thread. The buffer is decoded, copied and cleared under one lock, so no
        /// chunk is lost or handled twice. Logging, detection and data processing then run
        /// synchronously on the UI thread because they touch controls.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            string str;
            try
            {
                StopTimer();
                _busySerialPort = false;
                str = string.Empty;
                List<byte> input;

                lock (buffer)
                {
                    // The text is decoded with Encoding.Default. A copy of the raw bytes is also
                    // kept, so pages that parse binary data get them unchanged.
                    str = Encoding.Default.GetString(buffer.ToArray());
                    input = new List<byte>(buffer);
                    buffer.Clear();
                }
                this.Dispatcher.Invoke(() =>
                {
                    textBoxInfo.AppendText(DateTime.Now.ToString("[HH:mm:ss:fff]<- ") + str);
                    try
                    {
                        // In DFU mode, received data is never treated as an identification reply
                        // and goes only to DataProcess.
                        if (this._currentProduct != "DFU")
                            DetectProduct(str);
                        DataProcess(input, str);
                    }
                    catch (Exception e)
                    {
                        // Errors from detection or from a product page are only shown, and the
                        // port stays open. Errors in the outer block close the port.
                        MessageBox.Show(e.Message);
                    }
                });

            }
            catch (Exception ex)
            {
                SerialPortClose();
                MessageBox.Show("[SerialPort timer_Tick] " + ex.Message);
            }
        }

        /// <summary>
        /// 设置独占状态
        /// </summary>
        /// <param name="newStatus"></param>
        public void SetBusy(bool newStatus)
        {
            _busySerialPort = newStatus;
        }

        /// <summary>
        /// 设置运行时长
        /// </summary>
        /// <param name="time"></param>
        public void SetRunTime(string time)
        {
            labelRunTime.Content = time;
        }

        /// <summary>
        /// 设置温度
        /// </summary>
        /// <param name="temperature"></param>
        public void SetTemperature(string temperature)
        {
            labelTemperature.Content = temperature + "℃";
        }

        /// <summary>
        /// 设置提示信息
        /// </summary>
        /// <param name="tips"></param>
        public void SetTips(string tips)
        {
            this.textBlockTip.Text = tips;
        }

        /// <summary>
        /// Reads the background as a SolidColorBrush, so the getter throws if the label's
        /// background is any other kind of brush.
        /// </summary>
        public Color TemperatureColor
        {
            get
            {
                return ((SolidColorBrush)labelTemperature.Background).Color;
            }
            set
            {
                labelTemperature.Background = new SolidColorBrush(value);
            }
        }
        /// <summary>
        /// 设置连接状态
        /// </summary>
        /// <param name="online"></param>
        public void SetOnline(bool online)
        {
            // Pack URIs load the icons from the application's resources.
            string path = online ? "pack://application:,,,/Assets/icons/online.png" : "pack://application:,,,/Assets/icons/offline.png";
            var backgroundImage = new System.Windows.Media.ImageBrush();
            backgroundImage.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(path));
            this.labelOnline.Background = backgroundImage;
        }

        /// <summary>
        /// 返回串口打开状态
        /// </summary>
        /// <returns></returns>
        public bool GetIsOpen()
        {
            return serialPort.IsOpen;
        }

        /// <summary>
        /// Acts only on text that contains the identification prefix tested below followed by a
        /// comma, such as a reply to "*IDN?". Any other data leaves the current page as it is. The
        /// reply is split on commas to fill the info label.
        /// </summary>
        private void DetectProduct(string str)
        {
            List<string> info = new List<string>(str.Split(','));
            if (str.Contains("Draleren,"))
            {
                _parentWindow.Frame_Default();
                // The 9999 check runs first. Once that page is current, later identification
                // replies go to it as "SetProduct" and skip the list below, even if they name
                // another product.
                if (str.Contains("9999"))
                {
                    Set_ProductInfo(info);
                    this._currentProduct = "9999";
                    currentWindow = _window9999;
                }
                if (currentWindow == _window9999)
                    _window9999.Communication("SetProduct", str, this._currentProduct, null);
                else
                {
                    Set_ProductInfo(info);
                    // Codes are matched as substrings in this order, so each specific code is
                    // tested before its prefix. A reply containing "2151A" also contains "2151"
                    // and would otherwise take the generic 2151 branch. 2151M, 2151B and 2151
                    // share one page, and so do 3160 and 3161.
                    if (str.Contains("2151A"))
                    {
                        this._currentProduct = "2151A";
                        currentWindow = _window2151A;
                    }
                    else if (str.Contains("2151M"))
                    {
                        this._currentProduct = "2151M";
                        currentWindow = _window2151_M;
                    }
                    else if (str.Contains("2151B"))
                    {
                        this._currentProduct = "2151B";
                        currentWindow = _window2151_M;
                    }
                    else if (str.Contains("2151"))
                    {
                        this._currentProduct = "2151";
                        currentWindow = _window2151_M;
                    }
                    else if (str.Contains("2152"))
                    {
                        this._currentProduct = "2152";
                        currentWindow = _window2152;
                    }
                    else if (str.Contains("3160"))
                    {
                        this._currentProduct = "3160";
                        currentWindow = _window3160_1;
                    }
                    else if (str.Contains("3161"))
                    {
                        this._currentProduct = "3161";
                        currentWindow = _window3160_1;
                    }
                    else if (str.Contains("3162"))
                    {
                        this._currentProduct = "3162";
                        currentWindow = _window3162;
                    }
                    else if (str.Contains("3333"))
                    {
                        this._currentProduct = "3333";
                        currentWindow = _window3333;
                    }
                    else if (str.Contains("8001A"))
                    {
                        this._currentProduct = "8001A";
                        currentWindow = _window8001A;
                    }
                    else if (str.Contains("8010"))
                    {
                        this._currentProduct = "8010";
                        currentWindow = _window8010;
                    }
                    else if (str.Contains("9998"))
                    {
                        this._currentProduct = "9998";
                        currentWindow = _window9998;
                    }
                    else if (str.Contains("DFU"))
                    {
                        this._currentProduct = "DFU";
                        currentWindow = _windowDFU;
                    }
                }
                _parentWindow.frameMain.Navigate(currentWindow);
            }
        }

        /// <summary>
        /// 获取数据与处理
        /// </summary>
        /// <param name="input"></param>
        private void DataProcess(List<byte> input, string str)
        {

            // Pages that do not implement InterfaceCommunication receive nothing. Those that do
            // get the decoded text, the product code and the raw bytes.
            if (currentWindow is InterfaceCommunication communication)
            {
                // 类型检查成功，可以安全地使用communication变量
                communication.Communication("DataProcess", str, this._currentProduct, input);
            }


        }

        private void buttonSerialPortScan_Click(object sender, RoutedEventArgs e)
        {
            GetCOMList();
        }
        private void buttonSerialPortOpenClose_Click(object sender, RoutedEventArgs e)
        {
            if (serialPort.IsOpen)
            {
                SerialPortClose();
                this.buttonProductDetect.IsEnabled = false;
            }
            else
            {
                try
                {
                    // The port name is the text inside the parentheses: "USB Serial Device (COM3)"
                    // splits into "USB Serial Device ", "COM3" and "", so s[1] is "COM3". Text
                    // without parentheses makes s[1] throw, and the catch turns that into a closed
                    // port and a message.
                    string[] s = comboboxSerialPort.Text.Split('(', ')');
                    serialPort.PortName = s[1];
                    serialPort.Open();

                    this.buttonSerialPortOpenClose.Content = "关闭串口";
                    this.buttonSerialPortOpenClose.Background = new SolidColorBrush(Colors.YellowGreen);
                    comboboxSerialPort.IsEnabled = false;
                    this.buttonProductDetect.IsEnabled = true;
                }
                catch (Exception ex)
                {
                    SerialPortClose();
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Clears the product code so the next reply can be recognised from scratch, then asks the
        /// instrument to identify itself. DetectProduct handles the reply in a later timer tick.
        /// </summary>
        private void buttonProductDetect_Click(object sender, RoutedEventArgs e)
        {
            _currentProduct = "";
            SendCmd("*IDN?");
            _parentWindow.Frame_Default();
        }

        private void buttonSerialPortClear_Click(object sender, RoutedEventArgs e)
        {
            textBoxInfo.Clear();
        }

        private void buttonSerialPortSend_Click(object sender, RoutedEventArgs e)
        {
            // A line starting with "##" is never sent to the device. It selects a product page
            // locally, using the same substring order as DetectProduct, except that 9999 is tested
            // last and an unknown code shows an empty page.
            if (textBoxSend.Text.StartsWith("##"))
            {
                if (textBoxSend.Text.Contains("2151A"))
                {
                    this._currentProduct = "2151A";
                    currentWindow = _window2151A;
                }
                else if (textBoxSend.Text.Contains("2151M"))
                {
                    this._currentProduct = "2151M";
                    currentWindow = _window2151_M;
                }
                else if (textBoxSend.Text.Contains("2151B"))
                {
                    this._currentProduct = "2151B";
                    currentWindow = _window2151_M;
                }
                else if (textBoxSend.Text.Contains("2151"))
                {
                    this._currentProduct = "2151";
                    currentWindow = _window2151_M;
                }
                else if (textBoxSend.Text.Contains("2152"))
                {
                    this._currentProduct = "2152";
                    currentWindow = _window2152;
                }
                else if (textBoxSend.Text.Contains("3160"))
                {
                    this._currentProduct = "3160";
                    currentWindow = _window3160_1;
                }
                else if (textBoxSend.Text.Contains("3161"))
                {
                    this._currentProduct = "3161";
                    currentWindow = _window3160_1;
                }
                else if (textBoxSend.Text.Contains("3162"))
                {
                    this._currentProduct = "3162";
                    currentWindow = _window3162;
                }
                else if (textBoxSend.Text.Contains("3333"))
                {
                    this._currentProduct = "3333";
                    currentWindow = _window3333;
                }
                else if (textBoxSend.Text.Contains("8001A"))
                {
                    this._currentProduct = "8001A";
                    currentWindow = _window8001A;
                }
                else if (textBoxSend.Text.Contains("8010"))
                {
                    this._currentProduct = "8010";
                    currentWindow = _window8010;
                }
                else if (textBoxSend.Text.Contains("9998"))
                {
                    this._currentProduct = "9998";
                    currentWindow = _window9998;
                }
                else if (textBoxSend.Text.Contains("9999"))
                {
                    this._currentProduct = "9999";
                    currentWindow = _window9999;
                }
                else
                {
                    this._currentProduct = "Default";
                    currentWindow = new PageEmpty();
                }

                _parentWindow.frameMain.Navigate(currentWindow);
                // Returning here leaves the tip text as it is.
                return;
            }
            else
            {
                // The placeholder text that fills an empty box is not sent.
                if (textBoxSend.Text != "可以在此输入指令...")
                {
                    SendCmd(textBoxSend.Text);
                }
            }

            textBlockTip.Text = "";
        }

        /// <summary>
        /// Toggles the debug flag. Here the flag only changes the button colour; other code reads
        /// it through IsDebug.
        /// </summary>
        private void buttonSerialPortDebug_Click(object sender, RoutedEventArgs e)
        {
            _busyDebug = !_busyDebug;
            if (_busyDebug)
                this.buttonSerialPortDebug.Background = new SolidColorBrush(Colors.YellowGreen);
            else
                this.buttonSerialPortDebug.Background = new SolidColorBrush(Colors.White);
        }

        private void textBoxInfo_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Once the log passes 1,024,000 characters it is cleared completely, not trimmed.
            if (textBoxInfo.Text.Length > 1024000)
                textBoxInfo.Clear();
            textBoxInfo.ScrollToEnd();
        }

        private void textBoxSend_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter is marked handled so the box gets no newline, and the send button's Click is
            // raised so the same send logic runs.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                this.buttonSerialPortSend.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Shows up to three fields after the first one. For "Maker,2151A,SN01,V1.2,x" the label
        /// reads "2151A SN01 V1.2 ". Each later check overwrites the label with a longer string,
        /// and with one field or fewer the label is left unchanged.
        /// </summary>
        private void Set_ProductInfo(List<string> info)
        {
            if (info.Count > 1)
                labelInfo.Content = info[1] + " ";
            if (info.Count > 2)
                labelInfo.Content = info[1] + " " + info[2] + " ";
            if (info.Count > 3)
                labelInfo.Content = info[1] + " " + info[2] + " " + info[3] + " ";
        }

        /// <summary>
        /// Passes a made-up identification reply so that the DFU page is chosen through the normal
        /// detection path.
        /// </summary>
        public void OpenFormDFU()
        {
            DetectProduct("Draleren,DFU");
        }

        /// <summary>
        /// Sets even parity or none. The port's other settings are not changed.
        /// </summary>
        public void SerialPort_SetParity(bool isParity)
        {
            if (isParity)
                serialPort.Parity = Parity.Even;
            else
                serialPort.Parity = Parity.None;
        }

        /// <summary>
        /// Writes raw bytes with no line ending. content is only a log label, and an empty one is
        /// not logged. A len of zero or less writes nothing.
        /// </summary>
        public void SerialPort_DFUSendCmd(byte[] buffer, int len, string content)
        {
            if (content != string.Empty)
            {
                textBoxInfo.AppendText(DateTime.Now.ToString("[HH:mm:ss:fff]-> ") + content + "\r\n");
            }
            if (len > 0)
                serialPort.Write(buffer, 0, len);
        }

        /// <summary>
        /// Fills the send box with a temperature-protection command and tells the user to replace
        /// the value 55. Nothing is sent until they press Send.
        /// </summary>
        private void labelTemperature_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this._parentWindow.serialPortWindow.textBoxSend.Clear();
            this._parentWindow.serialPortWindow.SetTips("请设定保护温度阈值并发送指令!将55替换成您需要的值⬇\r\n");
            this.textBoxSend.AppendText("PROTect:TEMPerature 55");
        }

        /// <summary>
        /// Together with the LostFocus handler below, keeps a placeholder text in the send box
        /// while it is empty and unfocused.
        /// </summary>
        private void textBoxSend_GotFocus(object sender, RoutedEventArgs e)
        {
            if (textBoxSend.Text == "可以在此输入指令...")
                textBoxSend.Clear();
        }

        private void textBoxSend_LostFocus(object sender, RoutedEventArgs e)
        {
            if (textBoxSend.Text == "")
                textBoxSend.Text = "可以在此输入指令...";
        }
    }
}
