/*
 * Serial port settings dialog. It lists device names from ComData.MulGetHardwareInfo and
 * preselects the entry containing the current port name and baud rate. On save it sends a
 * rate-change frame to each channel in CommonData._ListData, then closes ComData's port, sets the
 * new name and rate, and reopens it. The frames are written straight to the still-open port, so
 * they must go out before CloseCom and the PortName and BaudRate change. Any validation failure
 * returns before the port is touched and leaves the window open.
 */
using System;
using System.Windows;

namespace SmartFlow
{
    /// <summary>
    /// Window_SetCom.xaml 的交互逻辑
    /// </summary>
    public partial class Window_SetCom : Window
    {
        public bool _bIsSave { get; set; }
        public bool _bIsNew { get; set; }
        public ChanelData _Model { get; set; }

        public Window_SetCom()
        {
            InitializeComponent();
            _bIsSave = false;
            _bIsNew = false;
        }

        #region 界面事件
        //取消
        private void Click_Cancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        //window加载事件
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //初始化COM口，波特率列表
            var stDeviceNames = ComData.MulGetHardwareInfo(ComData.HardwareEnum.Win32_PnPEntity, "Name");
            // Port names serve only to detect that none exist and to match the current port; the
            // combo box shows device names.
            var stPorts = System.IO.Ports.SerialPort.GetPortNames();
            //未找到可用端口
            if (stPorts.Length == 0)
            {
                MessageBox.Show("Please connect a COM Port! ");
                Close();
                return;
            }
            // The list holds hardware display names rather than bare port names, so EventSave has
            // to cut the port name out of the selection.
            Combo_Com.ItemsSource = stDeviceNames;
            Combo_Com.SelectedIndex = 0;

            // Preselection runs only when a port object already exists with a name; otherwise the
            // first device name stays selected.
            if (ComData._SerialPort1 != null)
            {
                if (!String.IsNullOrEmpty(ComData._SerialPort1.PortName))
                {
                    foreach (var stPort in stPorts)
                    {
                        if (stPort == ComData._SerialPort1.PortName)
                        {
                            foreach (var stDeviceName in stDeviceNames)
                            {
                                // A device is matched when its name contains the port in brackets,
                                // such as "(COM3)".
                                if (stDeviceName.Contains("(" + stPort + ")"))
                                {
                                    Combo_Com.SelectedValue = stDeviceName;
                                    break;
                                }
                            }
                            break;
                        }
                    }
                }
            }

            // The baud rate list holds strings, so the current integer rate is compared through
            // ToString.
            Combo_Bate.ItemsSource = ComData._ListComBaudRate;
            Combo_Bate.SelectedIndex = 0;
            if (ComData._SerialPort1 != null)
            {
                if (!String.IsNullOrEmpty(ComData._SerialPort1.PortName))
                {
                    foreach (var m in ComData._ListComBaudRate)
                    {
                        if (m == ComData._SerialPort1.BaudRate.ToString())
                        {
                            Combo_Bate.SelectedValue = m;
                            break;
                        }
                    }

                }
            }

        }
        //窗口移动
        private void Title_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        //保存
        private void Click_Save(object sender, RoutedEventArgs e)
        {
            EventSave();
        }
        #endregion 界面事件

        #region 事件

        //保存
        public void EventSave()
        {
            // A combo box reports -1 when nothing is selected.
            if (Combo_Com.SelectedIndex == -1)
            {
                MessageBox.Show("The COM Port to be set cannot be empty! ");
                return;
            }
            if (Combo_Bate.SelectedIndex == -1)
            {
                MessageBox.Show("Baud rate cannot be empty! ");
                return;
            }

            var stComPort = (string)(Combo_Com.SelectedValue);
            // Pulls "COM3" out of "USB Serial Port (COM3)"; if either bracket is missing, the
            // method returns and the port stays as it was.
            int iStart = stComPort.IndexOf("(COM");
            // Math.Max keeps the search start valid when "(COM" is not found.
            int iEnd = stComPort.IndexOf(")", Math.Max(iStart, 0), StringComparison.CurrentCultureIgnoreCase);
            if (iStart < 0 || iEnd < 0) { return; }
            // Example: in "USB Serial Port (COM3)", iStart is 16 and iEnd is 21, so the length is
            // 21 - 17 = 4 and Substring(17, 4) gives "COM3".
            var iLength = iEnd - (iStart + 1);
            if (iLength <= 0)
                return;
            stComPort = stComPort.Substring(iStart + 1, iLength);


            var strComBaudRate = (string)(Combo_Bate.SelectedValue);
            if (!String.IsNullOrEmpty(strComBaudRate))
            {
                // The selected rate must also appear in ComData._ListComBaudRate; a value outside
                // that list is rejected.
                var stRateRecord = ComData._ListComBaudRate.Find(str => str == strComBaudRate);
                if (String.IsNullOrEmpty(stRateRecord))
                {
                    MessageBox.Show("Illegal baud rate! ");
                    return;
                }
                // Every known device is told the new rate while the port still runs at the rate
                // the devices listen at.
                foreach (var ch in CommonData._ListData)
                {
                    // Each channel gets its own frame, and each SetCom call blocks for the send
                    // interval.
                    SetCom(ch.ByteChannel, Convert.ToInt32(strComBaudRate));
                }
                if (ComData._SerialPort1 != null)
                    ComData.CloseCom();
                ComData._ComPort = stComPort;
                ComData._SerialPort1.PortName = stComPort;
                ComData._SerialPort1.BaudRate = Convert.ToInt32(strComBaudRate);
            }
            else
            {
                MessageBox.Show("Illegal baud rate! ");
                return;
            }

            // Reached only after the port name and rate have been assigned.
            ComData.OpenCom();

            Close();
        }

        /// <summary>
        /// Frame: channel, 0x06, 0x00, 0x01, 0x00, a rate code and the CRC over the first six
        /// bytes. For example, 19200 maps to code 0x04.
        /// </summary>
        private void SetCom(byte btyChannel, int BaudRate)
        {

            byte[] bytesStatus = new byte[8];
            bytesStatus[0] = btyChannel;
            bytesStatus[1] = 0x06;
            bytesStatus[2] = 0x00;
            bytesStatus[3] = 0x01;
            bytesStatus[4] = 0x00;
            switch (BaudRate)
            {
                case 4800:
                    bytesStatus[5] = 0x01;
                    break;
                case 9600:
                    bytesStatus[5] = 0x02;
                    break;
                case 14400:
                    bytesStatus[5] = 0x03;
                    break;
                case 19200:
                    bytesStatus[5] = 0x04;
                    break;
                case 38400:
                    bytesStatus[5] = 0x05;
                    break;
                case 56000:
                    bytesStatus[5] = 0x06;
                    break;
                case 57600:
                    bytesStatus[5] = 0x07;
                    break;
                case 115200:
                    bytesStatus[5] = 0x08;
                    break;
                // Any rate not listed falls back to 0x02, the same code as 9600.
                default:
                    bytesStatus[5] = 0x02;
                    break;
            }

            uint crc16 = CRC.crc16tablefast(bytesStatus, 6);
            byte[] bytCRC = System.BitConverter.GetBytes(crc16);

            bytesStatus[6] = bytCRC[0];
            bytesStatus[7] = bytCRC[1];

            // Written at once rather than queued, since the port changes rate right after; the
            // send interval follows so the device answers before the next frame.
            if (!ComData._bIsOpen) return;
            // The write happens under the lock on CommonData._List_Command, so it cannot
            // interleave with other code that locks that list.
            lock (CommonData._List_Command)
            {
                try
                {
                    ComData._SerialPort1.Write(bytesStatus, 0, bytesStatus.Length);
                }
                catch (Exception ex)
                {
                    // A failed write is only logged; the method still sleeps and the save goes on.
                    Common_LogHelper.WriteLine("COM：" + ex.Message);
                }
            }
            // Runs on the UI thread, so three channels block the window for three intervals.
            System.Threading.Thread.Sleep(CommonData._iMinInterval);
        }

        //回车
        private void KeyDown_Window(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
                EventSave();
        }

        #endregion 事件

        #region 私有函数

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        #endregion
    }
}
