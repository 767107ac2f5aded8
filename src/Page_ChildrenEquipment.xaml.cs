/*
 * Drives one device channel's panel. A DispatcherTimer polls the device, tracks whether it is
 * online and runs a timed list of valve openings, while buttons and the Enter key send flow or
 * valve values the user types in. Each request is a byte frame laid out like Modbus RTU (address,
 * function, register, count, data, CRC) and is handed to CommonData.AddList for reads or
 * InsertList for writes. The bound ChanelData is shared state: the tick reads LastTime, _bWork and
 * the schedule from it, and clears its init flags to force rereads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SmartFlow
{
    /// <summary>
    /// Page_ChildrenEquipment.xaml 的交互逻辑
    /// </summary>
    public partial class Page_ChildrenEquipment : Page
    {
        /// <summary>
        /// Ticks on the UI dispatcher. The constructor creates it stopped, and only RefreshTimer
        /// starts it.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _Timer;

        /// <summary>
        /// 設備是否在線
        /// </summary>
        private bool _bIsInConnection { get; set; }

        /// <summary>
        /// 計時器的當前時間 
        /// </summary>
        private double dTimeCount = 0;

        /// <summary>
        /// 當前執行定時器的位置 
        /// </summary>
        private int iSchelCount = 0;

        /// <summary>
        /// iInterval is the poll period in milliseconds; RefreshTimer later replaces it with the
        /// model's IInterval.
        /// </summary>
        public Page_ChildrenEquipment(int iInterval)
        {
            InitializeComponent();

            _bIsInConnection = false;
            _Timer = new System.Windows.Threading.DispatcherTimer();
            _Timer.Interval = TimeSpan.FromMilliseconds(iInterval);
            _Timer.Tick += _Timer_Tick;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // On load, the light shows the last known connection state, the flow entry group is
            // active and the valve group is disabled.
            if (_bIsInConnection)
                Light_Status.Fill = System.Windows.Media.Brushes.Green;
            else
                Light_Status.Fill = System.Windows.Media.Brushes.Red;

            SetFlowGroupEnable(true);
            SetFamenGroupEnable(false);
        }

        /// <summary>
        /// 讀設備的初始化數據
        /// </summary>
        public void ReadInitData(byte byt)
        {
            // Read request: address byte, function 0x03, start register 0x0003, count 0x0011 (17
            // registers), then the CRC of the first 6 bytes.
            byte[] btyRead = new byte[8];
            btyRead[0] = byt;
            btyRead[1] = 0x03;
            btyRead[2] = 0x00;
            btyRead[3] = 0x03;
            btyRead[4] = 0x00;
            btyRead[5] = 0x11;

            UInt32 crc16 = CRC.crc16tablefast(btyRead, 6);
            // On a little-endian machine, bytCRC[0] is the CRC's low byte, so the frame carries
            // the low byte first; the upper two bytes of the UInt32 are dropped.
            byte[] bytCRC = BitConverter.GetBytes(crc16);
            btyRead[6] = bytCRC[0];
            btyRead[7] = bytCRC[1];

            CommonData.AddList(btyRead);
        }

        /// <summary>
        /// 讀設備的基本數據 
        /// </summary>
        public void ReadBasicData(byte byt)
        {
            // Same frame shape as ReadInitData, reading 10 registers from 0x0028 (40).
            byte[] btyRead = new byte[8];
            btyRead[0] = byt;
            btyRead[1] = 0x03;
            btyRead[2] = 0x00;
            btyRead[3] = 0x28;
            btyRead[4] = 0x00;
            btyRead[5] = 0x0A;

            UInt32 crc16 = CRC.crc16tablefast(btyRead, 6);
            byte[] bytCRC = BitConverter.GetBytes(crc16);
            btyRead[6] = bytCRC[0];
            btyRead[7] = bytCRC[1];

            CommonData.AddList(btyRead);
        }

        /// <summary>
        /// 讀流量參數設置數據 
        /// </summary>
        public void ReadFlowSetData(byte byt)
        {
            // Reads 2 registers from 0x0022 (34).
            byte[] btyRead = new byte[8];
            btyRead[0] = byt;
            btyRead[1] = 0x03;
            btyRead[2] = 0x00;
            btyRead[3] = 0x22;
            btyRead[4] = 0x00;
            btyRead[5] = 0x02;

            UInt32 crc16 = CRC.crc16tablefast(btyRead, 6);
            byte[] bytCRC = BitConverter.GetBytes(crc16);
            btyRead[6] = bytCRC[0];
            btyRead[7] = bytCRC[1];

            CommonData.AddList(btyRead);
        }

        public void RefreshTimer()
        {
            // DestroyPage runs first and detaches the handler, so re-adding it below keeps exactly
            // one Tick subscription however often this runs. The interval is then taken from the
            // model.
            ChanelData model = (ChanelData)this.DataContext;

            DestroyPage();
            _Timer.Interval = TimeSpan.FromMilliseconds(model.IInterval);
            _Timer.IsEnabled = true;
            _Timer.Tick += _Timer_Tick;
            _Timer.Start();
        }

        /// <summary>
        /// 銷毀
        /// </summary>
        public void DestroyPage()
        {
            // Once the timer is stopped and the handler removed, no further ticks reach this page.
            // Removing a handler that is not attached does nothing.
            _Timer.IsEnabled = false;
            _Timer.Stop();
            _Timer.Tick -= _Timer_Tick;
        }

        private void Page_UnLoaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Each tick first updates the online state. If the channel is working, the tick then moves
        /// through the init read, the basic read, and finally periodic data reads plus the valve
        /// schedule. With the port closed, it only clears the read flags.
        /// </summary>
        private void _Timer_Tick(object sender, EventArgs e)
        {
            ChanelData model = (ChanelData)this.DataContext;

            if (ComData._bIsOpen)
            {
                // DispatcherTimer raises Tick on the UI thread, so these Invoke calls run their UI
                // updates right away on that same thread.
                this.Dispatcher.Invoke(() =>
                {
                    //檢測設備與應用程序的連接狀態 
                    if (model.LastTime.AddMilliseconds(CommonData._iTimeout) <= DateTime.Now)
                    {
                        // The device counts as offline once LastTime is _iTimeout ms or more in
                        // the past; with _iTimeout at 3000, a reply 3 s old already counts as
                        // offline. Going offline clears both read flags, so the sequence restarts
                        // from the init read.
                        if (_bIsInConnection)
                        {
                            Light_Status.Fill = System.Windows.Media.Brushes.Red;
                            _bIsInConnection = false;

                            model._B_IsInit = false;
                            model._B_IsReadBasic = false;
                        }
                    }
                    else
                    {
                        // On the change to online, init and basic reads are queued at once, in
                        // addition to the ones the polling below sends.
                        if (!_bIsInConnection)
                        {
                            ReadInitData(model.ByteChannel);
                            ReadBasicData(model.ByteChannel);

                            Light_Status.Fill = System.Windows.Media.Brushes.Green;
                            _bIsInConnection = true;
                        }
                    }
                });

                // With _bWork off, only the connection light is kept up to date; no reads or
                // schedule steps run.
                if (!model._bWork) return;

                //讀設備的初始數據
                if (!model._B_IsInit)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        // The serial number label stays hidden, and the init read is reissued
                        // every tick, until _B_IsInit becomes true.
                        lab_SN.Visibility = Visibility.Hidden;
                    });


                    //讀設備的初始化數據給文本框 
                    ReadInitData(model.ByteChannel);
                }
                else
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        lab_SN.Visibility = Visibility.Visible;
                    });

                    // Basic data is requested every tick until _B_IsReadBasic is true, and the
                    // type and version labels stay hidden until then.
                    if (!model._B_IsReadBasic)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            lab_EquipmentType.Visibility = Visibility.Hidden;
                            lab_Version.Visibility = Visibility.Hidden;
                        });

                        //讀設備的基本數據給文本框 
                        ReadBasicData(model.ByteChannel);

                    }
                    else
                    {
                        // Once basic data is in, the type and version labels show only when the
                        // equipment type string is not blank.
                        if (string.IsNullOrEmpty(model._Str_EquipmentType.Trim()))
                        {
                            //设备类型为空时隐藏类型和版本 
                            this.Dispatcher.Invoke(() =>
                            {
                                lab_EquipmentType.Visibility = Visibility.Hidden;
                                lab_Version.Visibility = Visibility.Hidden;
                            });
                        }
                        else
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                lab_EquipmentType.Visibility = Visibility.Visible;
                                lab_Version.Visibility = Visibility.Visible;
                            });
                        }

                        //讀數據給文本框 
                        ReadComData(model.ByteChannel);

                        //当前是否进入任务排程状态 
                        if (model._bIsInSchel)
                        {
                            //完成任务排程 
                            if (model.List_AutoControl.Count <= 0 || iSchelCount > model.List_AutoControl.Count - 1)
                            {
                                // The schedule ends when the list is empty or the index has run
                                // past the last step. The valve is then set to 0 and the counters
                                // reset, so an empty list just closes the valve and leaves
                                // schedule mode.
                                SetFamen(model.ByteChannel, 0);

                                iSchelCount = 0;
                                dTimeCount = 0;
                                model._bIsInSchel = false;
                            }
                            else//执行任务排程 
                            {
                                // iSchelCount is the current step and dTimeCount the seconds spent
                                // in it. The first step's opening is sent only on the very first
                                // tick; each later step's opening is sent when the previous step
                                // expires.
                                AutoControl autoControl = model.List_AutoControl[iSchelCount];
                                if (dTimeCount == 0 && iSchelCount == 0)
                                    SetFamen(model.ByteChannel, autoControl.DFS);

                                // ITime times 60 is compared with a counter that grows by
                                // IInterval/1000 each tick. With IInterval 500 and ITime 2, the
                                // check sees 0, 0.5, and so on, and first passes at 120, on the
                                // 241st tick of the step.
                                if (dTimeCount >= autoControl.ITime * 60)
                                {
                                    dTimeCount = 0;

                                    //执行
                                    iSchelCount++;

                                    // When the last step expires, no valve value is sent here; the
                                    // next tick finds the index past the end and closes the valve.
                                    if (iSchelCount <= model.List_AutoControl.Count - 1)
                                    {
                                        AutoControl autoControl1 = model.List_AutoControl[iSchelCount];
                                        SetFamen(model.ByteChannel, autoControl1.DFS);
                                    }
                                }

                                // The counter grows after the check, so the tick that started a
                                // step counts toward that step's time.
                                dTimeCount += model.IInterval / 1000.0;
                            }
                        }
                        else
                        {
                            // Outside schedule mode the counters are held at zero, so the next
                            // schedule starts from its first step.
                            iSchelCount = 0;
                            dTimeCount = 0;
                            model._bIsInSchel = false;
                        }
                    }
                }
            }
            else
            {
                // With the port closed, both read flags are cleared, so init and basic data are
                // read again once it opens.
                model._B_IsInit = false;
                model._B_IsReadBasic = false;
            }


        }

        /// <summary>
        /// 讀取反控數據
        /// </summary>
        private void ReadComData(byte byt)
        {
            // Reads 16 registers (0x10) starting at 0x0014 (20). The tick sends this on every pass
            // once init and basic data are in.
            byte[] btyRead = new byte[8];
            btyRead[0] = byt;
            btyRead[1] = 0x03;
            btyRead[2] = 0x00;
            btyRead[3] = 0x14;
            btyRead[4] = 0x00;
            btyRead[5] = 0x10;

            UInt32 crc16 = CRC.crc16tablefast(btyRead, 6);
            byte[] bytCRC = BitConverter.GetBytes(crc16);
            btyRead[6] = bytCRC[0];
            btyRead[7] = bytCRC[1];

            CommonData.AddList(btyRead);
        }

        /// <summary>
        /// 設置流量值 
        /// </summary>
        public void SetFlow(byte btyChannel, double dFlow)
        {
            // The requested value is stored unscaled, and the success flag is cleared before the
            // frame is queued.
            ChanelData info = (ChanelData)this.DataContext;

            info._B_FlowSetSuccess = false;

            info._D_FlowSet = (decimal)dFlow;

            // The scale depends on the equipment type: 12.5 becomes 12500 when CheckAgreement
            // accepts the type, and 1250 otherwise.
            if (CommonData.CheckAgreement(info._Str_EquipmentType))
            {
                dFlow *= 1000;
            }
            else
            {
                dFlow *= 100;
            }

            //设置的大小 
            int iFlow = (int)Math.Round(dFlow);

            // Write-multiple frame (function 0x10) for 3 registers from 0x0021 with 6 data bytes.
            // Register 0x21 gets 0x0000, the same value SetFlowControlMode writes there, and the
            // next two registers hold the scaled flow big-endian, so 1250 goes out as 00 00 04 E2.
            byte[] btyWrite = new byte[15];
            btyWrite[0] = btyChannel;
            btyWrite[1] = 0x10;
            btyWrite[2] = 0x00;
            btyWrite[3] = 0x21;
            btyWrite[4] = 0x00;
            btyWrite[5] = 0x03;
            btyWrite[6] = 0x06;
            btyWrite[7] = 0x00;
            btyWrite[8] = 0x00;
            btyWrite[9] = (byte)((iFlow >> 24) & 0xFF);
            btyWrite[10] = (byte)((iFlow >> 16) & 0xFF);
            btyWrite[11] = (byte)((iFlow >> 8) & 0xFF);
            btyWrite[12] = (byte)(iFlow & 0xFF);

            UInt32 crc16 = CRC.crc16tablefast(btyWrite, 13);
            byte[] bytCRC = BitConverter.GetBytes(crc16);
            btyWrite[13] = bytCRC[0];
            btyWrite[14] = bytCRC[1];

            CommonData.InsertList(btyWrite);
        }

        /// <summary>
        /// 設置流量計流量控制模式 
        /// </summary>
        public void SetFlowControlMode(byte btyChannel)
        {
            // Single-register write (function 0x06) of 0x0000 to register 0x0021.
            byte[] btyWrite = new byte[8];
            btyWrite[0] = btyChannel;
            btyWrite[1] = 0x06;
            btyWrite[2] = 0x00;
            btyWrite[3] = 0x21;
            btyWrite[4] = 0x00;
            btyWrite[5] = 0x00;

            UInt32 crc16 = CRC.crc16tablefast(btyWrite, 6);
            byte[] bytCRC = BitConverter.GetBytes(crc16);
            btyWrite[6] = bytCRC[0];
            btyWrite[7] = bytCRC[1];


            CommonData.InsertList(btyWrite);

            Common_LogHelper.WriteLine("The setting for the source flow：" + CommonData.byteToHexStr(btyWrite));
        }

        /// <summary>
        /// 設置源閥豪開度 
        /// </summary>
        public void SetFamen(byte btyChannel, double dFamen)
        {
            // As in SetFlow, the unscaled opening is stored and the success flag cleared first.
            // The schedule in the tick also sends through this method.
            ChanelData info = (ChanelData)this.DataContext;

            info._B_FamenSetSuccess = false;

            info._D_FamenSet = (decimal)dFamen;

            //设置的大小 
            int iFamen = (int)Math.Round(dFamen * 100);

            // Writes 4 registers from 0x0021 with 8 data bytes: 0x0003 into 0x21, matching
            // SetFamenControlMode, then a zero register, then the opening times 100 as a
            // big-endian 32-bit value. For example, 45.5 becomes 4550, sent as 00 00 11 C6.
            byte[] btyWrite = new byte[17];
            btyWrite[0] = btyChannel;
            btyWrite[1] = 0x10;
            btyWrite[2] = 0x00;
            btyWrite[3] = 0x21;
            btyWrite[4] = 0x00;
            btyWrite[5] = 0x04;
            btyWrite[6] = 0x08;
            btyWrite[7] = 0x00;
            btyWrite[8] = 0x03;
            btyWrite[9] = 0x00;
            btyWrite[10] = 0x00;
            btyWrite[11] = (byte)((iFamen >> 24) & 0xFF);
            btyWrite[12] = (byte)((iFamen >> 16) & 0xFF);
            btyWrite[13] = (byte)((iFamen >> 8) & 0xFF);
            btyWrite[14] = (byte)(iFamen & 0xFF);

            UInt32 crc16 = CRC.crc16tablefast(btyWrite, 15);
            byte[] bytCRC = BitConverter.GetBytes(crc16);
            btyWrite[15] = bytCRC[0];
            btyWrite[16] = bytCRC[1];

            CommonData.InsertList(btyWrite);

            Common_LogHelper.WriteLine("The setting for the source valve：" + CommonData.byteToHexStr(btyWrite));
        }

        /// <summary>
        /// 設置閥豪開度値 的控制模式 
        /// </summary>
        public void SetFamenControlMode(byte btyChannel)
        {
            // Single-register write of 0x0003 to register 0x0021.
            byte[] btyWrite = new byte[8];
            btyWrite[0] = btyChannel;
            btyWrite[1] = 0x06;
            btyWrite[2] = 0x00;
            btyWrite[3] = 0x21;
            btyWrite[4] = 0x00;
            btyWrite[5] = 0x03;

            UInt32 crc16 = CRC.crc16tablefast(btyWrite, 6);
            byte[] bytCRC = BitConverter.GetBytes(crc16);
            btyWrite[6] = bytCRC[0];
            btyWrite[7] = bytCRC[1];

            CommonData.InsertList(btyWrite);
        }

        private void Click_Type(object sender, RoutedEventArgs e)
        {
        }

        private void Click_SetFlow(object sender, RoutedEventArgs e)
        {
            EventSetFlow();
        }

        /// <summary>
        /// 设置流量值 
        /// </summary>
        public void EventSetFlow()
        {
            // The entry is checked in order: not empty, then numeric, then in range. Each failure
            // shows a message and sends nothing.
            if (string.IsNullOrEmpty(txt_Flow.Text.Trim()))
            {
                MessageBox.Show("Flow value cannot be empty!");
                return;
            }

            string strFlow = txt_Flow.Text.Trim();
            Double dFlow = -1;

            //判断输入的是否是数字类 
            if (Double.TryParse(strFlow, out dFlow))
            {
                // TryParse has already filled dFlow, so this second parse gives the same value.
                dFlow = Convert.ToDouble(strFlow);
            }
            else
            {
                MessageBox.Show("Flow value must be numeric!");
                return;
            }

            ChanelData info = (ChanelData)this.DataContext;

            // Nonzero values below 1% of full range are refused. For a 500 range, 0 and anything
            // from 5 to 500 pass, and 0.5 is refused. Negative values are refused.
            if (dFlow > 0 && dFlow < info._D_AllRange / 100)
            {
                MessageBox.Show("Flow value from 0 to 1% of full range cannot be set, except for 0 and 1.");
                return;
            }
            else if (dFlow < 0)
            {
                MessageBox.Show("Flow value cannot be negative!");
                return;
            }
            else if (dFlow > info._D_AllRange)
            {
                MessageBox.Show("Flow value cannot exceed the maximum range!");
                return;
            }

            // The box is cleared only after a frame has been queued, so a rejected value stays in
            // it for editing.
            SetFlow(info.ByteChannel, dFlow);

            txt_Flow.Text = "";
        }

        private void Click_CancelFlow(object sender, RoutedEventArgs e)
        {
            txt_Flow.Text = "";
        }

        private void Click_SetFamen(object sender, RoutedEventArgs e)
        {
            EventSetFamen();
        }

        /// <summary>
        /// 設置閥門開度 
        /// </summary>
        public void EventSetFamen()
        {
            // Checks the typed opening the way EventSetFlow checks flow, but against a fixed 0 to
            // 100 scale. Zero and 1 through 100 are sent; negatives and values above 100 are
            // refused.
            if (string.IsNullOrEmpty(txt_Famen.Text.Trim()))
            {
                MessageBox.Show("Valve opening percentage cannot be empty! ");
                return;
            }

            string strFamen = txt_Famen.Text.Trim();
            Double dFamen = -1;

            //判断输入的是否是数字类 
            if (Double.TryParse(strFamen, out dFamen))
            {
                dFamen = Convert.ToDouble(strFamen);
            }
            else
            {
                MessageBox.Show("Valve opening percentage must be numeric!");
                return;
            }

            //设置的值只能是 1 ~ 100 之间的数值,设置的值时小于1的数值是，数据不允许设置 
            if (dFamen > 0 && dFamen < 1)
            {
                MessageBox.Show("Valve opening percentage from 0 to 1% cannot be set, except for 0 and 1.");
                return;
            }
            else if (dFamen < 0)
            {
                MessageBox.Show("Valve opening percentage cannot be negative! ");
                return;
            }
            else if (dFamen > 100)
            {
                MessageBox.Show("Valve opening percentage must be a value less than or equal to 100! ");
                return;
            }

            ChanelData info = (ChanelData)this.DataContext;

            SetFamen(info.ByteChannel, dFamen);

            txt_Famen.Text = "";
        }

        private void Click_CancelFamen(object sender, RoutedEventArgs e)
        {
            txt_Famen.Text = "";
        }

        private void Click_SetEquipment(object sender, RoutedEventArgs e)
        {
            // The settings window shares this channel's ChanelData as its DataContext, so edits
            // there change the same object the timer reads. ShowDialog blocks until the window
            // closes.
            ChanelData info = (ChanelData)this.DataContext;

            ((App)Application.Current)._Win_SetChannel = new Window_SetChannel();
            ((App)Application.Current)._Win_SetChannel.DataContext = info;
            ((App)Application.Current)._Win_SetChannel.Closing += _Win_SetChannel_Closing;
            ((App)Application.Current)._Win_SetChannel.ShowDialog();
        }

        /// <summary>
        /// The handler detaches itself and clears the App reference, so a closed window is not
        /// kept.
        /// </summary>
        private void _Win_SetChannel_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ((App)Application.Current)._Win_SetChannel.Closing -= _Win_SetChannel_Closing;
            ((App)Application.Current)._Win_SetChannel = null;
        }

        private void Checked_Flow(object sender, RoutedEventArgs e)
        {
            SetFlowGroupEnable(true);
            SetFamenGroupEnable(false);
        }

        /// <summary>
        /// Both group methods set both radio buttons, keeping exactly one of them checked. Each
        /// caller here passes opposite flags to the pair, and only the enabled group's box takes
        /// focus.
        /// </summary>
        public void SetFlowGroupEnable(bool bFlag)
        {
            rd_Flow.IsChecked = bFlag;
            rd_Famen.IsChecked = !bFlag;

            txt_Flow.IsEnabled = bFlag;
            btn_FlowCancel.IsEnabled = bFlag;
            btn_FlowOK.IsEnabled = bFlag;

            if (bFlag)
            {
                txt_Flow.Focus();
            }
        }

        private void Checked_Famen(object sender, RoutedEventArgs e)
        {
            SetFlowGroupEnable(false);
            SetFamenGroupEnable(true);
        }

        public void SetFamenGroupEnable(bool bFlag)
        {
            rd_Flow.IsChecked = !bFlag;
            rd_Famen.IsChecked = bFlag;

            txt_Famen.IsEnabled = bFlag;
            btn_FamenCancel.IsEnabled = bFlag;
            btn_FamenOK.IsEnabled = bFlag;

            if (bFlag)
            {
                txt_Famen.Focus();
            }
        }

        /// <summary>
        /// Enter in the flow box runs the same path as the OK button; KeyDown_Famen does the same
        /// for the valve box.
        /// </summary>
        private void KeyDown_Flow(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                EventSetFlow();
        }

        private void KeyDown_Famen(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                EventSetFamen();
        }
    }
}
