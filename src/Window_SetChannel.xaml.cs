/*
 * Channel settings dialog bound to a ChanelData. It builds fixed byte frames for that channel and
 * passes each to CommonData.InsertList: a flow percentage preceded by a mode frame, a
 * password-gated zero calibration, an accumulated-flow clear and a factory reset. Every frame
 * starts with the channel byte and ends with a two-byte CRC from CRC.crc16tablefast over all the
 * bytes before it. The zero, clear and reset actions set _bIsWait and _dtStartTime, and a 50 ms
 * timer then shows a timeout once five seconds pass unless Message clears _bIsWait first.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;

namespace SmartFlow
{
    /// <summary>
    /// Window_SetChannel.xaml 的交互逻辑
    /// </summary>
    public partial class Window_SetChannel : Window
    {
        // 定时发送命令
        private DispatcherTimer _Timer_Command;

        /// <summary>
        /// True while a reply is awaited; cleared by the timeout tick or by Message.
        /// </summary>
        public bool _bIsWait { get; set; }
        /// <summary>
        /// Start of the five-second wait; reset together with _bIsWait by each action.
        /// </summary>
        public DateTime _dtStartTime { get; set; }
        public bool _bIsSave { get; set; }
        public bool _bIsNew { get; set; }
        public ChanelData _Model { get; set; }
        public bool _bCanLogin { get; set; }

        /// <summary>
        /// Fifteen choices in steps of 5 from 95% down to 25%; Window_Loaded selects the first, so
        /// the default is 95.
        /// </summary>
        public ObservableCollection<string> _List_Range = new ObservableCollection<string>
        {
            "95%","90%", "85%", "80%", "75%", "70%", "65%", "60%", "55%", "50%", "45%", "40%", "35%", "30%", "25%"
        };

        public Window_SetChannel()
        {
            InitializeComponent();
            _bIsSave = false;
            _bIsNew = false;
            _bCanLogin = false;

            _bIsWait = false;
            _dtStartTime = DateTime.Now;


            // Ticks on the window's dispatcher, so the handler runs on the UI thread.
            _Timer_Command = new DispatcherTimer();
            _Timer_Command.Tick += _Timer_Command_Tick;
            _Timer_Command.Interval = TimeSpan.FromMilliseconds(50);
            _Timer_Command.IsEnabled = true;
            _Timer_Command.Start();
            // Stopped with the window, so the dispatcher lets it go.
            Closed += (s, e) => _Timer_Command.Stop();
        }

        /// <summary>
        /// Example: a wait started at t=0 s is reported by the first tick after t=5 s, which clears
        /// the flag so the message appears only once.
        /// </summary>
        private void _Timer_Command_Tick(object sender, EventArgs e)
        {
            if (!_bIsWait)
                return;

            if (_dtStartTime.AddSeconds(5) < DateTime.Now)
            {
                _bIsWait = false;
                this.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show("Timeout! The operation failed!");
                });
            }
        }

        #region 界面事件
        //取消
        private void Click_Cancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
        //window加载事件
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Combo_Range.ItemsSource = _List_Range;
            Combo_Range.SelectedIndex = 0;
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
            // The loop only checks that this channel byte appears in CommonData._ListData; the
            // window closes whether or not a frame was sent.
            var model = (ChanelData)(DataContext);


            foreach (var dm in CommonData._ListData)
            {
                if (dm.ByteChannel == model.ByteChannel)
                {
                    // The list offers 95% down to 25%; the chosen percentage is sent, e.g. "95%" sends 95.
                    var stRange = Combo_Range.SelectedValue;
                    SetFlow(Convert.ToInt32(stRange.ToString().TrimEnd('%')));
                    break;
                }
            }

            Close();
        }

        //设置流量
        public void SetFlow(int iResult)
        {
            // Uses the bound model's channel byte as the frame address.
            var model = (ChanelData)DataContext;
            SetFlow(model.ByteChannel, iResult);
        }
        //设置流量
        public void SetFlow(byte btyChannel, int iFlow)
        {
            // The mode frame is inserted before the value frame.
            SetFlowControlMode(btyChannel);


            // Frame layout: seven fixed header bytes, a four-byte value at indexes 7 to 10, then
            // two CRC bytes.
            byte[] bytesStatus = new byte[13];
            bytesStatus[0] = btyChannel;
            bytesStatus[1] = 0x10;
            bytesStatus[2] = 0x00;
            bytesStatus[3] = 0x22;
            bytesStatus[4] = 0x00;
            bytesStatus[5] = 0x02;
            bytesStatus[6] = 0x04;
            // Most significant byte first; for example 95 (0x0000005F) is stored as 00 00 00 5F.
            bytesStatus[7] = (byte)(iFlow >> 24 & 0xFF);
            bytesStatus[8] = (byte)(iFlow >> 16 & 0xFF);
            bytesStatus[9] = (byte)(iFlow >> 8 & 0xFF);
            bytesStatus[10] = (byte)(iFlow & 0xFF);

            // The CRC goes low byte first; BitConverter is little-endian on the platform, so
            // bytCRC[0] is the low byte.
            uint crc16 = CRC.crc16tablefast(bytesStatus, 11);
            // GetBytes on a uint returns four bytes, but only the lower two are sent.
            byte[] bytCRC = System.BitConverter.GetBytes(crc16);
            bytesStatus[11] = bytCRC[0];
            bytesStatus[12] = bytCRC[1];
            CommonData.InsertList(bytesStatus);
        }

        //设置流量控制模式
        public void SetFlowControlMode(byte btyChannel)
        {
            // Eight-byte frame: six fixed bytes, then the CRC of those six.
            byte[] bytesStatus = new byte[8];
            bytesStatus[0] = btyChannel;
            bytesStatus[1] = 0x06;
            bytesStatus[2] = 0x00;
            bytesStatus[3] = 0x21;
            bytesStatus[4] = 0x00;
            bytesStatus[5] = 0x00;

            uint crc16 = CRC.crc16tablefast(bytesStatus, 6);
            byte[] bytCRC = System.BitConverter.GetBytes(crc16);
            bytesStatus[6] = bytCRC[0];
            bytesStatus[7] = bytCRC[1];

            CommonData.InsertList(bytesStatus);

        }

        //设置零点
        private void Click_SetZero(object sender, RoutedEventArgs e)
        {
            var model = (ChanelData)this.DataContext;

            // Cleared first so that a stale true from an earlier dialog cannot skip the password.
            _bCanLogin = false;
            Window_Password wind = new Window_Password();
            wind.DataContext = model;
            // ShowDialog blocks until the password window closes, and this handler sets _bCanLogin
            // only when the password check succeeded.
            wind.Closing += new System.ComponentModel.CancelEventHandler(Win_SetPasswordClosing);
            wind.ShowDialog();
            // Resetting the flag means the next click asks for the password again.
            if (_bCanLogin)
            {
                _bCanLogin = false;
            }
            else
                return;



            // The calibration frame is sent and the wait starts only after both the password and
            // this Yes confirmation.
            var result = MessageBox.Show("Zero calibration is about to start. Are you sure?", "Tag", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.No)
                return;

            _bIsWait = true;
            _dtStartTime = DateTime.Now;

            SetZero(model.ByteChannel);
        }

        //设置密码窗口关闭
        private void Win_SetPasswordClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var win = (Window_Password)(sender);
            // A failed or cancelled dialog leaves _bCanLogin false and the handler still attached;
            // the dialog is not reused.
            if (!win._bIsRight)
                return;

            _bCanLogin = true;
            win.Closing -= Win_SetPasswordClosing;
        }

        public void SetZero(byte btyChannel)
        {
            // Same header as SetReset; only byte 5 differs (0x01 here, 0x02 there).
            byte[] bytesStatus = new byte[8];
            bytesStatus[0] = btyChannel;
            bytesStatus[1] = 0x06;
            bytesStatus[2] = 0x00;
            bytesStatus[3] = 0x25;
            bytesStatus[4] = 0x00;
            bytesStatus[5] = 0x01;


            uint crc16 = CRC.crc16tablefast(bytesStatus, 6);
            byte[] bytCRC = System.BitConverter.GetBytes(crc16);
            bytesStatus[6] = bytCRC[0];
            bytesStatus[7] = bytCRC[1];
            CommonData.InsertList(bytesStatus);
        }





        //设置累计流量
        private void Click_SetAllFlow(object sender, RoutedEventArgs e)
        {
            // Confirmation comes first, so answering No sends nothing and starts no wait.
            var result = MessageBox.Show("Accumulated flow is about to be cleared. Are you sure?", "Tag", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.No)
                return;


            _bIsWait = true;
            _dtStartTime = DateTime.Now;

            var model = (ChanelData)this.DataContext;
            SetAllFlow(model.ByteChannel);
        }

        public void SetAllFlow(byte btyChannel)
        {
            // Seventeen bytes: seven header bytes, eight zero bytes at indexes 7 to 14, then the
            // CRC over the first 15.
            byte[] bytesStatus = new byte[17];
            bytesStatus[0] = btyChannel;
            bytesStatus[1] = 0x10;
            bytesStatus[2] = 0x00;
            bytesStatus[3] = 0x18;
            bytesStatus[4] = 0x00;
            bytesStatus[5] = 0x04;
            bytesStatus[6] = 0x08;
            bytesStatus[7] = 0x00;
            bytesStatus[8] = 0x00;
            bytesStatus[9] = 0x00;
            bytesStatus[10] = 0x00;
            bytesStatus[11] = 0x00;
            bytesStatus[12] = 0x00;
            bytesStatus[13] = 0x00;
            bytesStatus[14] = 0x00;

            uint crc16 = CRC.crc16tablefast(bytesStatus, 15);
            byte[] bytCRC = System.BitConverter.GetBytes(crc16);
            bytesStatus[15] = bytCRC[0];
            bytesStatus[16] = bytCRC[1];

            CommonData.InsertList(bytesStatus);
        }



        private void Click_Reset(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show("Reset to factory conditions. Are you sure?", "Tag", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.No)
                return;


            // The wait timer starts when the frame is queued, not when it is sent.
            _bIsWait = true;
            _dtStartTime = DateTime.Now;

            var model = (ChanelData)this.DataContext;
            SetReset(model.ByteChannel);

        }

        //恢复出厂设置
        public void SetReset(byte btyChannel)
        {
            byte[] bytesStatus = new byte[8];
            bytesStatus[0] = btyChannel;
            bytesStatus[1] = 0x06;
            bytesStatus[2] = 0x00;
            bytesStatus[3] = 0x25;
            bytesStatus[4] = 0x00;
            bytesStatus[5] = 0x02;


            uint crc16 = CRC.crc16tablefast(bytesStatus, 6);
            byte[] bytCRC = System.BitConverter.GetBytes(crc16);
            bytesStatus[6] = bytCRC[0];
            bytesStatus[7] = bytCRC[1];

            CommonData.InsertList(bytesStatus);
        }

        /// <summary>
        /// Clearing _bIsWait before showing the text stops the timer from also reporting a timeout
        /// for the same operation.
        /// </summary>
        public void Message(string strMessage)
        {
            _bIsWait = false;
            MessageBox.Show(strMessage);
        }

        //回车
        private void KeyDown_Window(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter in this window acts like Save and closes it.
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
