using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections.Generic;

namespace velbenix
{
    public partial class WindowDFU : Page, InterfaceCommunication
    {
        // 状态机 //
        private enum stateFsm_t
        {
            START,
            WAITING,

            Cmd_Baudrate_Match,
            Cmd_Get_Command,
            Cmd_Get_ID,
            Cmd_Get_Stack1,
            Cmd_Get_Stack2,
            Cmd_Get_Stack3,

            Cmd_WaitingForErase,
            Cmd_Erase,

            Cmd_WaitingForProgram1,
            Cmd_WaitingForProgram2,
            Cmd_Program,

            Cmd_WaitingForVerify1,
            Cmd_WaitingForVerify2,
            Cmd_WaitingForVerify3,
            Cmd_Verify,

            END
        }

        private bool _busy;
        private uint _erasePage;
        private uint _baseAddress = 0x08000000;
        private uint firmwareSize;
        private uint _startAddress;
        private uint _stopAddress;
        private byte[] _arrayFirmware = new byte[0x100000];
        private byte[] buffer = new byte[1024];
        private stateFsm_t _stateFsm;
        DispatcherTimer timer = new DispatcherTimer();
        MainWindow _parentWindow;

        public WindowDFU(MainWindow parent)
        {
            InitializeComponent();

            _parentWindow = parent;

            Init_Timer();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            DFU_Close();

            string str = "温馨提示：\r\n" +
                         "1. 升级前请确认选择正确的固件并严格按照正确的流程进行操作！\r\n" +
                         "2. 升级前请关闭LD和TEC，并禁用自启动功能！\r\n" +
                         "3. 升级过程中请勿断电和断开通信线缆！！\r\n" +
                         "4. 升级过程中请勿操作电脑！\r\n" +
                         "5. 升级完成后请断电重启！\r\n" +
                         "6. 严禁在激光器工作时升级！\r\n\r\n";
            textBoxInfo.Text = str;
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            _parentWindow.serialPortWindow.SerialPort_SetParity(false);
        }

        private void Init_Timer()
        {
            timer.Interval = TimeSpan.FromMilliseconds(10);
            timer.Tick += timer_Tick;

            StopTimer();
        }

        public void StartTimer()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (timer.IsEnabled == false)
                {
                    timer.Start();
                }
            }));
        }

        public void StopTimer()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                timer.Stop();
            }));
        }

        private void textBoxInfo_TextChanged(object sender, TextChangedEventArgs e)
        {
            textBoxInfo.ScrollToEnd();
        }

        private void SendCmd(string cmd)
        {
            _parentWindow.serialPortWindow.SendCmd(cmd);
        }

        private void buttonImportFirmware_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "固件 (*.hex)|*hex";
            try
            {
                if (openFileDialog.ShowDialog() == true)
                {
                    textBoxPath.Text = openFileDialog.FileName;
                    Array.Clear(_arrayFirmware, 0, _arrayFirmware.Length);
                    uint fileLength = HEX_File_To_Bin_File.Hex_To_Bin(textBoxPath.Text, ref _arrayFirmware, ref _startAddress);
                    _baseAddress = _startAddress;
                    if (fileLength > 0x7FFFFFFF || fileLength <= 0x1000)
                    {
                        textBoxInfo.AppendText("请选择正确的固件!\r\n");
                        textBoxPath.Text = "请导入固件";
                        return;
                    }
                    _erasePage = fileLength / 2048;
                    firmwareSize = fileLength;
                    textBoxInfo.AppendText($"起始地址: 0x{_startAddress.ToString("X8")}; 固件大小: {fileLength} Bytes; 需要擦除: {_erasePage} Pages\r\n");
                    if (_erasePage > 45)
                    {
                        textBoxInfo.AppendText("固件 > 90K, 请选择正确的固件!\r\n");
                        textBoxPath.Text = "请导入固件";
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void buttonEnterDFU_Click(object sender, RoutedEventArgs e)
        {
            SendCmd("SYSTem:DFU");
        }

        private void buttonUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (textBoxPath.Text == string.Empty || textBoxPath.Text == "请导入固件")
            {
                MessageBox.Show("请导入正确的固件!\r\n");
                return;
            }
            if (_startAddress == 0)
            {
                MessageBox.Show("请选择正确的起始地址!\r\n");
                return;
            }

            if (!textBoxCID.Text.Contains("0x468"))
            {
                textBoxInfo.AppendText("错误的CID\r\n");
                return;
            }

            _stopAddress = _startAddress + firmwareSize;

            textBoxInfo.AppendText($"结束地址: 0x{_stopAddress.ToString("X8")}\r\n");

            buttonUpdate.IsEnabled = false;
            buttonImportFirmware.IsEnabled = false;

            if (_stateFsm == stateFsm_t.WAITING)
            {
                _stateFsm = stateFsm_t.Cmd_WaitingForErase;
            }
        }

        private void DFU_Close() 
        {
            StopTimer();

            Mouse.OverrideCursor = null;

            buttonUpdate.IsEnabled = false;
            progressBarUpdate.Value = 0;

            _busy = false;
            _stateFsm = stateFsm_t.START;

            _parentWindow.serialPortWindow.SerialPort_SetParity(false);
        }

        private void buttonReset_Click(object sender, RoutedEventArgs e)
        {
            buttonImportFirmware.IsEnabled = true;
            buttonEnterDFU.IsEnabled = true;

            textBoxPath.Text = "请导入固件";
            _startAddress = 0;
            firmwareSize = 0;

            DFU_Close();
        }

        private void buttonClear_Click(object sender, RoutedEventArgs e)
        {
            textBoxInfo.Clear();
        }

        #region Interface

        /// <summary>
        /// 接口
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="data"></param>
        /// <param name="currentProduct"></param>
        public void Communication(string cmd, string data, string currentProduct, List<byte> input)
        {
            try
            {
                if (data.Contains("Jump to DFU"))
                {
                    if ((_stateFsm == stateFsm_t.END) || (_stateFsm == stateFsm_t.START))
                    {
                        textBoxInfo.AppendText($"跳转DFU模式完成!\r\n");

                        buttonEnterDFU.IsEnabled = false;

                        DFU_Close();

                        _parentWindow.serialPortWindow.SerialPort_SetParity(true);

                        _stateFsm = stateFsm_t.Cmd_Baudrate_Match;

                        StartTimer();
                        return;
                    }
                }

                if (_stateFsm == stateFsm_t.Cmd_Baudrate_Match && input.Count == 1)
                {
                    textBoxInfo.AppendText($"波特率协商成功!\r\n");

                    _stateFsm = stateFsm_t.Cmd_Get_Command;
                }
                else if (_stateFsm == stateFsm_t.Cmd_Get_Command && input.Count == 15)
                {
                    textBoxInfo.AppendText($"已建立连接!\r\n");

                    _stateFsm = stateFsm_t.Cmd_Get_ID;
                }
                else if (_stateFsm == stateFsm_t.Cmd_Get_ID && input.Count == 5)
                {
                    textBoxCID.Text = "Chip ID: 0x" + input[2].ToString("X") + input[3].ToString("X");

                    _stateFsm = stateFsm_t.Cmd_Get_Stack1;
                }
                else if (_stateFsm == stateFsm_t.Cmd_Get_Stack1 && input[0] == 0x79)
                {
                    _stateFsm = stateFsm_t.Cmd_Get_Stack2;
                }
                else if (_stateFsm == stateFsm_t.Cmd_Get_Stack2 && input[0] == 0x79)
                {
                    _stateFsm = stateFsm_t.Cmd_Get_Stack3;
                }
                else if (_stateFsm == stateFsm_t.Cmd_Get_Stack3 && input.Count == 5)
                {
                    if (input[3] == 0x00 && input[4] == 0x20)
                    {
                        textBoxInfo.AppendText($"栈顶合法，允许升级!\r\n");

                        buttonUpdate.IsEnabled = true;

                        _stateFsm = stateFsm_t.WAITING;
                    }
                    else
                    {
                        textBoxInfo.AppendText($"栈顶不合法!\r\n");

                        buttonUpdate.IsEnabled = false;

                        _stateFsm = stateFsm_t.END;
                    }
                }
                else if (_stateFsm == stateFsm_t.Cmd_WaitingForErase && input[0] == 0x79)
                {
                    _stateFsm = stateFsm_t.Cmd_Erase;
                }
                else if (_stateFsm == stateFsm_t.Cmd_Erase && input[0] == 0x79)
                {
                    _stateFsm = stateFsm_t.Cmd_WaitingForProgram1;
                }

                else if (_stateFsm == stateFsm_t.Cmd_WaitingForProgram1 && input[0] == 0x79)
                {
                    _stateFsm = stateFsm_t.Cmd_WaitingForProgram2;
                }
                else if (_stateFsm == stateFsm_t.Cmd_WaitingForProgram2 && input[0] == 0x79)
                {
                    _stateFsm = stateFsm_t.Cmd_Program;
                }
                else if (_stateFsm == stateFsm_t.Cmd_Program && input[0] == 0x79)
                {
                    _stateFsm = stateFsm_t.Cmd_WaitingForProgram1;
                }

                else if (_stateFsm == stateFsm_t.Cmd_WaitingForVerify1 && input[0] == 0x79)
                {
                    _stateFsm = stateFsm_t.Cmd_WaitingForVerify2;
                }
                else if (_stateFsm == stateFsm_t.Cmd_WaitingForVerify2 && input[0] == 0x79)
                {
                    _stateFsm = stateFsm_t.Cmd_WaitingForVerify3;
                }
                else if (_stateFsm == stateFsm_t.Cmd_WaitingForVerify3 && input[0] == 0x79)
                {
                    input.CopyTo(buffer, 0);

                    _stateFsm = stateFsm_t.Cmd_Verify;
                }
                else if (_stateFsm == stateFsm_t.Cmd_Verify)
                {
                    return;
                }
                else
                {
                    _stateFsm = stateFsm_t.END;
                    _busy = false;
                    return;
                }

                _busy = false;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            if (_busy)
            {
                return;
            }

            try
            {
                switch (_stateFsm)
                {
                    case stateFsm_t.Cmd_Baudrate_Match:
                        _busy = true;

                        buffer[0] = 0x7F;

                        _parentWindow.serialPortWindow.SerialPort_DFUSendCmd(buffer, 1, "7F");
                        break;
                    case stateFsm_t.Cmd_Get_Command:
                        _busy = true;

                        buffer[0] = 0x00; buffer[1] = 0xFF;

                        _parentWindow.serialPortWindow.SerialPort_DFUSendCmd(buffer, 2, "00 FF");
                        break;
                    case stateFsm_t.Cmd_Get_ID:
                        _busy = true;

                        buffer[0] = 0x02; buffer[1] = 0xFD;

                        _parentWindow.serialPortWindow.SerialPort_DFUSendCmd(buffer, 2, "02 FD");
                        break;
                    case stateFsm_t.Cmd_Get_Stack1:
                        _busy = true;

                        buffer[0] = 0x11; buffer[1] = 0xEE;

                        _parentWindow.serialPortWindow.SerialPort_DFUSendCmd(buffer, 2, "11 EE");
                        break;
                    case stateFsm_t.Cmd_Get_Stack2:
                        _busy = true;

                        buffer[0] = 0x08; buffer[1] = 0x00; buffer[2] = 0x00; buffer[3] = 0x00; buffer[4] = 0x08;

                        _parentWindow.serialPortWindow.SerialPort_DFUSendCmd(buffer, 5, "08 00 00 00 08");
                        break;
                    case stateFsm_t.Cmd_Get_Stack3:
                        _busy = true;

                        buffer[0] = 0x03; buffer[1] = 0xFC;

                        _parentWindow.serialPortWindow.SerialPort_DFUSendCmd(buffer, 2, "03 FC");
                        break;

                    case stateFsm_t.Cmd_WaitingForErase:
                        _busy = true;

                        Mouse.OverrideCursor = Cursors.Wait;

                        buffer[0] = 0x44; buffer[1] = 0xBB;

                        _parentWindow.serialPortWindow.SerialPort_DFUSendCmd(buffer, 2, "44 BB");
                        break;
                    case stateFsm_t.Cmd_Erase:
                        {
                            _busy = true;
                            byte checksum = 0x00;

                            buffer[0] = 0x00; buffer[1] = (byte)_erasePage;

                            progressBarUpdate.Maximum = ((buffer[1] + 1) << 1);

                            int i = 0;
                            byte j = 0;
                            for (i = 0, j = 0; i < (((buffer[1] + 1) << 1)); i += 2, j++)
                            {
                                buffer[i + 2] = 0x00;
                                buffer[i + 2 + 1] = (byte)(j + ((_baseAddress - 0x08000000) >> 11));
#if true
                                textBoxInfo.AppendText("Erasing Address: 0x" + (_baseAddress + ((uint)j << 11)).ToString("X8") + "...\r\n");
#endif
                            }
                            progressBarUpdate.Value = ((buffer[1] + 1) << 1);
                            for (i = 0; i < ((((buffer[1] + 1) << 1)) + 2); i++)
                            {
                                checksum ^= buffer[i];
                            }
                            buffer[i] = checksum;

                            for (i = 0; i < (((buffer[1] + 1) << 1) + 3); i++)
                            {
                                _parentWindow.serialPortWindow.SerialPort_DFUSendCmd(buffer, 0, buffer[i].ToString("X2"));
                            }
                            _parentWindow.serialPortWindow.SerialPort_DFUSendCmd(buffer, (((buffer[1] + 1) << 1) + 3), "");
                        }
                        break;

                    case stateFsm_t.Cmd_WaitingForProgram1:
                        progressBarUpdate.Maximum = (_stopAddress - _baseAddress);
                        if ((_startAddress - _baseAddress) > progressBarUpdate.Maximum)
                        {
                            progressBarUpdate.Value = progressBarUpdate.Maximum;
                        }
                        else
                        {
                            progressBarUpdate.Value = (_startAddress - _baseAddress);
                        }
                        if (_startAddress >= _stopAddress)
                        {
                            textBoxInfo.AppendText($"写入完成!\r\n");

                            _startAddress = _baseAddress;
                            _stateFsm = stateFsm_t.Cmd_WaitingForVerify1;
                            return;
                        }
                        else
                        {
                            _busy = true;

                            buffer[0] = 0x31; buffer[1] = 0xCE;

                            _parentWindow.serialPortWindow.SerialPort_DFUSendCmd(buffer, 2, "31 CE");
                        }
                        break;
                    case stateFsm_t.Cmd_WaitingForProgram2:
                        _busy = true;

                        buffer[0] = (byte)((_startAddress >> 24) & 0xFF);
                        buffer[1] = (byte)((_startAddress >> 16) & 0xFF);
                        buffer[2] = (byte)((_startAddress >> 8) & 0xFF);
                        buffer[3] = (byte)(_startAddress & 0xFF);
                        buffer[4] = (byte)(buffer[0] ^ buffer[1] ^ buffer[2] ^ buffer[3]);

                        textBoxInfo.AppendText("Programming Address: 0x" + _startAddress.ToString("X8") + "...\r\n");

                        _parentWindow.serialPortWindow.SerialPort_DFUSendCmd(buffer, 5, "");
                        break;
                    case stateFsm_t.Cmd_Program:
                        {
                            _busy = true;
                            byte checksum = 0;
                            if ((_arrayFirmware.Length - (_startAddress - _baseAddress)) >= 256)
                            {
                                buffer[0] = 0xFF;
                            }
                            else
                            {
                                buffer[0] = (byte)(_arrayFirmware.Length - (_startAddress - _baseAddress) - 1);
                            }

                            Array.Copy(_arrayFirmware, (_startAddress - _baseAddress), buffer, 1, buffer[0] + 1);

                            int i = 0;
                            for (i = 0; i < (buffer[0] + 2); i++)
                            {
                                checksum ^= buffer[i];
                            }
                            buffer[i] = checksum;
                            _parentWindow.serialPortWindow.SerialPort_DFUSendCmd(buffer, buffer[0] + 3, "");
                            _startAddress += 256;
                        }
                        break;

                    case stateFsm_t.Cmd_WaitingForVerify1:
                        progressBarUpdate.Maximum = (_stopAddress - _baseAddress);
                        if ((_startAddress - _baseAddress) > progressBarUpdate.Maximum)
                        {
                            progressBarUpdate.Value = progressBarUpdate.Maximum;
                        }
                        else
                        {
                            progressBarUpdate.Value = (_startAddress - _baseAddress);
                        }
                        if (_startAddress >= _stopAddress)
                        {
                            textBoxInfo.AppendText($"校验完成!\r\n");
                            textBoxInfo.AppendText($"请重启设备电源以启动运行!\r\n");

                            _stateFsm = stateFsm_t.END;
                            return;
                        }
                        else
                        {
                            _busy = true;

                            buffer[0] = 0x11; buffer[1] = 0xEE;

                            _parentWindow.serialPortWindow.SerialPort_DFUSendCmd(buffer, 2, "11 EE");
                        }
                        break;

                    case stateFsm_t.Cmd_WaitingForVerify2:
                        _busy = true;

                        buffer[0] = (byte)((_startAddress >> 24) & 0xFF);
                        buffer[1] = (byte)((_startAddress >> 16) & 0xFF);
                        buffer[2] = (byte)((_startAddress >> 8) & 0xFF);
                        buffer[3] = (byte)(_startAddress & 0xFF);
                        buffer[4] = (byte)(buffer[0] ^ buffer[1] ^ buffer[2] ^ buffer[3]);

                        textBoxInfo.AppendText("Verifing Address: 0x" + _startAddress.ToString("X8") + "...\r\n");

                        _parentWindow.serialPortWindow.SerialPort_DFUSendCmd(buffer, 5, "");
                        break;
                    case stateFsm_t.Cmd_WaitingForVerify3:
                        _busy = true;

                        if ((_arrayFirmware.Length - (_startAddress - _baseAddress)) >= 256)
                        {
                            buffer[0] = 0xFF;
                        }
                        else
                        {
                            buffer[0] = (byte)(_arrayFirmware.Length - (_startAddress - _baseAddress) - 1);
                        }
                        buffer[1] = (byte)(buffer[0] ^ 0xFF);

                        _parentWindow.serialPortWindow.SerialPort_DFUSendCmd(buffer, 2, "");
                        break;
                    case stateFsm_t.Cmd_Verify:
                        {
                            _busy = true;

                            uint verifyLen;
                            if ((_arrayFirmware.Length - (_startAddress - _baseAddress)) >= 256)
                            {
                                verifyLen = 256;
                            }
                            else
                            {
                                verifyLen = (byte)(_arrayFirmware.Length - (_startAddress - _baseAddress));
                            }

                            uint j = 0;
                            for (j = 0; j < verifyLen; j++)
                            {
                                if (_arrayFirmware[_startAddress - _baseAddress + j] != buffer[j + 1])
                                {
                                    textBoxInfo.AppendText($"Verify ERROR Address: 0x{(_startAddress + j).ToString("X8")}...\r\n");
                                    textBoxInfo.AppendText($"{_arrayFirmware[_startAddress - _baseAddress + j].ToString("X2")} != {buffer[j + 1].ToString("X2")}\r\n");

                                    textBoxInfo.AppendText($"校验失败!\r\n");
                                    textBoxInfo.AppendText($"升级失败，请点击重置按钮并重启设备电源重新尝试升级!\r\n");

                                    _stateFsm = stateFsm_t.END;
                                    _busy = false;

                                    return;
                                }
                            }

                            _startAddress += 256;
                            _stateFsm = stateFsm_t.Cmd_WaitingForVerify1;
                            _busy = false;
                        }
                        break;

                    case stateFsm_t.END:
                        {
                            DFU_Close();
                        }
                        break;
                }
            }
            catch (Exception err)
            {
                DFU_Close();

                MessageBox.Show(_stateFsm.ToString());
                MessageBox.Show(err.Message);
            }
        }

        #endregion
    }
}
