/*
 * Reads and writes a device's communication address and baud rate by building fixed 8-byte command
 * frames and queuing them through CommonData.InsertList. Each frame is six bytes followed by a CRC
 * of those six, and the read and baud-rate commands are skipped when an identical frame is already
 * in CommonData._List_Command. The read button, SetAddress and a queued baud-rate write set
 * _bIsWait and stamp _dtStartTime. The reply handlers clear the flag and show the result, and a 50
 * ms timer reports a timeout once five seconds pass with the flag still set. The baud rate travels
 * as an index from 1 to 8, mapped from and back to the text shown in Combo_Bate.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace SmartFlow
{
    /// <summary>
    /// Interaction logic for Window_SetEquipmentParameter.xaml
    /// </summary>
    public partial class Window_SetEquipmentParameter : Window
    {
        /// <summary>
        /// True while a reply is awaited; the timer checks for a timeout only while this is set.
        /// </summary>
        public bool _bIsWait { get; set; }
        /// <summary>
        /// The moment the current wait began; the five-second timeout is measured from here.
        /// </summary>
        public DateTime _dtStartTime { get; set; }
        /// <summary>
        /// 命令接收计时器
        /// </summary>
        DispatcherTimer _Timer_Command;
        public Window_SetEquipmentParameter()
        {
            InitializeComponent();
            _bIsWait = false;
            this._dtStartTime = DateTime.Now;//当前时间
            this._Timer_Command = new DispatcherTimer();//命令接收计时器
            this._Timer_Command.Tick += _Timer_Command_Tick;
            this._Timer_Command.Interval = TimeSpan.FromMilliseconds(50);//50ms间隔来触发
            this._Timer_Command.IsEnabled = true;
            this._Timer_Command.Start();
            // Stopped with the window, so the dispatcher lets it go.
            this.Closed += (s, e) => this._Timer_Command.Stop();
        }

        private void _Timer_Command_Tick(object sender, EventArgs e)
        {
            if (_bIsWait == false) return;
            // A wait started at time t times out on the first tick later than t plus five seconds,
            // so roughly one 50 ms interval late at most. The flag is cleared before the message
            // so the timeout is reported once.
            if (this._dtStartTime.AddSeconds(5) < DateTime.Now)
            {
                _bIsWait = false;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    MessageBox.Show("Timeout! The operation failed!");
                }));
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The first entry is selected as a default, then replaced by the open port's current
            // rate when that rate is one of the listed items.
            Combo_Bate.ItemsSource = ComData._ListComBaudRate;
            Combo_Bate.SelectedIndex = 0;
            if (ComData._SerialPort1 == null) return;
            if (string.IsNullOrEmpty(ComData._SerialPort1.PortName)) return;
            if (string.IsNullOrEmpty(ComData._SerialPort1.BaudRate.ToString())) return;
            // IndexOf matches the item itself, so the list must hold the rate as the same text
            // that BaudRate.ToString() gives, such as "9600".
            if (Combo_Bate.Items.IndexOf(ComData._SerialPort1.BaudRate.ToString()) < 0) return;
            Combo_Bate.SelectedValue = ComData._SerialPort1.BaudRate.ToString();
        }
        #region 界面移动窗口
        /// <summary>
        /// 点击鼠标移动窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Title_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        #endregion

        private void KeyDown_Window(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) ReadEquipmentAddress();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Clears the wait first so the timer stops counting toward a timeout. The returned address
        /// is then shown and copied into txt_Address, ready for a later write.
        /// </summary>
        public void MessageGetAddress(byte byt)
        {
            _bIsWait = false;
            MessageBox.Show("Succeeded in reading the device address! The current address is: " + byt.ToString());
            txt_Address.Text = byt.ToString();
        }
        /// <summary>
        /// Same handling as MessageGetAddress, for the reply to a written address.
        /// </summary>
        public void MessageSetAddress(byte byt)
        {
            _bIsWait = false;
            MessageBox.Show("Succeeded in writing the device address! Current address is: " + byt.ToString());
            txt_Address.Text = byt.ToString();
        }
        public void MessageSetBautRate(int iBautRate)
        {
            _bIsWait = false;
            string strBaut = "";
            // Reverse of the table in EventSetBautRate, so index 8 gives "115200". An index
            // outside 1..8 leaves the text empty, and the method then ends with no message, though
            // the wait is already cleared.
            switch (iBautRate)
            {
                case 1:
                    strBaut = "4800";
                    break;
                case 2:
                    strBaut = "9600";
                    break;
                case 3:
                    strBaut = "14400";
                    break;
                case 4:
                    strBaut = "19200";
                    break;
                case 5:
                    strBaut = "38400";
                    break;
                case 6:
                    strBaut = "56000";
                    break;
                case 7:
                    strBaut = "57600";
                    break;
                case 8:
                    strBaut = "115200";
                    break;
            }
            if (string.IsNullOrEmpty(strBaut)) return;
            MessageBox.Show("Succeeded in setting the baud rate! The current baud rate is: " + strBaut.ToString());
            Combo_Bate.SelectedValue = strBaut;
        }
        private void Click_ReadAddress(object sender, RoutedEventArgs e)
        {
            // The wait is started before the frame is built, so the five-second limit counts from
            // the click.
            _bIsWait = true;
            this._dtStartTime = DateTime.Now;//当前时间
            ReadEquipmentAddress();
        }
        private void ReadEquipmentAddress()
        {
            //获取DTU通信地址
            byte[] Bytes_Get_Address = new byte[8];
            // The frame uses no user input, so every call produces the same bytes.
            Bytes_Get_Address[0] = 0xFE;
            Bytes_Get_Address[1] = 0x03;
            Bytes_Get_Address[2] = 0x00;
            Bytes_Get_Address[3] = 0x00;
            Bytes_Get_Address[4] = 0x00;
            Bytes_Get_Address[5] = 0x01;
            // The frame is six bytes plus a CRC over those six. BitConverter follows the machine
            // byte order, so on little-endian hardware bytCRC[0] is the low byte and is sent first.
            uint crc16 = CRC.crc16tablefast(Bytes_Get_Address, 6);
            byte[] bytCRC = BitConverter.GetBytes(crc16);
            Bytes_Get_Address[6] = bytCRC[0];
            Bytes_Get_Address[7] = bytCRC[1];

            // The queue is locked while it is scanned, and frames are compared as hex strings. A
            // read already waiting to be sent is therefore not queued twice.
            lock (CommonData._List_Command)
            {
                foreach (byte[] b in CommonData._List_Command)
                {
                    string strOld = CommonData.byteToHexStr(b);
                    string strNew = CommonData.byteToHexStr(Bytes_Get_Address);
                    if (strOld == strNew) return;
                }
            }
            CommonData.InsertList(Bytes_Get_Address);
        }
        private void Click_SetAddress(object sender, RoutedEventArgs e)
        {
            EventSetAddress();
        }
        /// <summary>
        /// 设置设备通信地址
        /// </summary>
        public void EventSetAddress()
        {
            // Same checks as the address part of EventSetBautRate: the text must be present,
            // numeric and within 1..255, and each failure ends with a message.
            if (string.IsNullOrEmpty(txt_Address.Text.Trim()) == true)
            {
                MessageBox.Show("Address cannot be empty! ");
                return;
            }
            string strAddress = txt_Address.Text.Trim();
            int iAddress = -1;
            if (int.TryParse(strAddress, out iAddress) == false)
            {
                MessageBox.Show("Address must be numeric! ");
                return;
            }
            iAddress = Convert.ToInt32(strAddress);
            if (iAddress <= 0)
            {
                MessageBox.Show("Address must be a positive integer greater than 0! ");
                return;
            }
            else if (iAddress > 255)
            {
                MessageBox.Show("Address must be a positive integer less than 256! ");
                return;
            }
            SetAddress(iAddress);
        }
        /// <summary>
        /// 设置设备通信地址
        /// </summary>
        /// <param name="iAddress">通信地址</param>
        public void SetAddress(int iAddress)
        {
            //设置DTU通信地址
            byte[] Bytes_Set_Address = new byte[8];
            Bytes_Set_Address[0] = 0xFE;
            Bytes_Set_Address[1] = 0x06;
            Bytes_Set_Address[2] = 0x00;
            Bytes_Set_Address[3] = 0x00;//地址
            // The value goes out high byte first in bytes 4 and 5, so 200 becomes 0x00 then 0xC8.
            // When called from EventSetAddress, with its 1..255 range, byte 4 is 0.
            Bytes_Set_Address[4] = (byte)((iAddress >> 8) & 0xFF);
            Bytes_Set_Address[5] = (byte)(iAddress & 0xFF);
            uint crc16 = CRC.crc16tablefast(Bytes_Set_Address, 6);
            // GetBytes on a uint yields four bytes, and only the first two are placed in the
            // frame.
            byte[] bytCRC = BitConverter.GetBytes(crc16);
            Bytes_Set_Address[6] = bytCRC[0];
            Bytes_Set_Address[7] = bytCRC[1];
            // The reply is awaited only once the frame is queued.
            _bIsWait = true;
            this._dtStartTime = DateTime.Now;//当前时间
            CommonData.InsertList(Bytes_Set_Address);
        }

        private void Click_SetBautRate(object sender, RoutedEventArgs e)
        {
            EventSetBautRate();
        }
        /// <summary>
        /// 设置设备波特率
        /// </summary>
        public void EventSetBautRate()
        {
            if (string.IsNullOrEmpty(txt_Address.Text.Trim()) == true)
            {
                MessageBox.Show("Address cannot be empty! ");
                return;
            }
            string strAddress = txt_Address.Text.Trim();
            int iAddress = -1;
            if (int.TryParse(strAddress, out iAddress) == false)
            {
                MessageBox.Show(" Address must be numeric! ");
                return;
            }
            iAddress = Convert.ToInt32(strAddress);
            if (iAddress <= 0)
            {
                MessageBox.Show("Address must be a positive integer greater than 0! ");
                return;
            }
            else if (iAddress > 255)
            {
                MessageBox.Show("Address must be a positive integer less than 256! ");
                return;
            }
            int iBautRateIndex = -1;//波特率索引
            // SelectedValue is read as a string, so a value of any other type, or no selection,
            // gives null and matches no case.
            switch (Combo_Bate.SelectedValue as string)
            {
                case "4800":
                    iBautRateIndex = 1;
                    break;
                case "9600":
                    iBautRateIndex = 2;
                    break;
                case "14400":
                    iBautRateIndex = 3;
                    break;
                case "19200":
                    iBautRateIndex = 4;
                    break;
                case "38400":
                    iBautRateIndex = 5;
                    break;
                case "56000":
                    iBautRateIndex = 6;
                    break;
                case "57600":
                    iBautRateIndex = 7;
                    break;
                case "115200":
                    iBautRateIndex = 8;
                    break;
            }
            // An unlisted rate ends here silently, with nothing queued and no wait started.
            if (iBautRateIndex == -1) return;
            // 波特率: 4800, 9600,14400, 19200, 38400,56000, 57600, 115200 八选一; 对应值:1,2,3,4,5,6,7,8 （须为整数）
            SetBautRate(iAddress, iBautRateIndex);
        }
        /// <summary>
        /// 设置设备波特率
        /// </summary>
        /// <param name="iAddress">设备地址</param>
        /// <param name="iBautRateIndex">波特率1,2,3,4,5,6,7,8</param>
        private void SetBautRate(int iAddress, int iBautRateIndex )
        {
            //设置DTU波特率
            byte[] Bytes_Set_BautRate = new byte[8];
            // Unlike the address frames, which start with 0xFE, this frame starts with the
            // validated address from txt_Address. Because that address is within 1..255, the cast
            // does not wrap.
            Bytes_Set_BautRate[0] = (byte)iAddress;
            Bytes_Set_BautRate[1] = 0x06;
            Bytes_Set_BautRate[2] = 0x00;
            Bytes_Set_BautRate[3] = 0x01;//波特率
            Bytes_Set_BautRate[4] = 0x00;
            // For example, "38400" maps to index 5, which puts 0x00 and 0x05 in bytes 4 and 5
            // before the CRC.
            Bytes_Set_BautRate[5] = (byte)iBautRateIndex;
            uint crc16 = CRC.crc16tablefast(Bytes_Set_BautRate, 6);
            byte[] bytCRC = BitConverter.GetBytes(crc16);
            Bytes_Set_BautRate[6] = bytCRC[0];
            Bytes_Set_BautRate[7] = bytCRC[1];


            // A duplicate returns before the wait flag is set, so no timeout is reported for a
            // write that was not queued again.
            lock (CommonData._List_Command)
            {
                foreach (byte[] b in CommonData._List_Command)
                {
                    string strOld = CommonData.byteToHexStr(b);
                    string strNew = CommonData.byteToHexStr(Bytes_Set_BautRate);
                    if (strOld == strNew) return;
                }
            }
            
            // The reply is awaited only once the frame is queued.
            _bIsWait = true;
            this._dtStartTime = DateTime.Now;//当前时间
            CommonData.InsertList(Bytes_Set_BautRate);
        }
    }
}
