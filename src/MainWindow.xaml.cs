/*
 * Main window of a serial Modbus flow-meter program, which loads the shared settings, opens the
 * port and starts a timer that sends queued commands at a fixed interval. The port thread hands
 * each received frame to DataInformation, which moves the work onto the UI thread. AnalysisData
 * then matches the frame's first byte to a channel in CommonData._ListData and dispatches on the
 * function code and byte count to fill that ChanelData or to notify whichever settings window is
 * open. While recording is on, each real-time reply from a selected channel is stored as a row in
 * the offline SQLite database, and the window lists, exports and deletes these batches.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Threading;

namespace SmartFlow
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 字段
        /// <summary>
        /// A new channel is added to the first two pages. A removed channel is taken off those two
        /// pages, and the graphics page is then redrawn from the shared lists.
        /// </summary>
        private Page_Equipment _Page_Equipment;
        private Page_AutoControl _Page_AutoControl;
        private Page_InOneGraphics _Page_InOneGraphics;
        /// <summary>
        /// 按最小发送间隔逐条发送命令
        /// </summary>
        private DispatcherTimer _Timer_Send;
        /// <summary>
        /// 打开中的设备参数窗口，未打开时为null
        /// </summary>
        private Window_SetEquipmentParameter _Win_SetEquipmentParameter = null;
        #endregion

        public MainWindow()
        {
            // The frames and list_Log used below exist only after this call.
            InitializeComponent();

            // ComData.InitConfig copies CommonData._iTimeout, so CommonData is read first.
            CommonData.InitData();
            CommonData.InitConfig();
            ComData.InitConfig();
            // The database must be open before RefreshLog at the end of the constructor reads the
            // stored batches.
            Common_SQLite.InitOffLineDatabase();
            // The callbacks are set here, before Window_Loaded opens the port, so frames and error
            // texts have a receiver from the first read.
            ComData.DataInformation = DataInformation;
            ComData.SystemErrorInformation = SystemErrorInformation;

            _Page_Equipment = new Page_Equipment();
            // The equipment page raises this to delete a channel, and RemovePage spreads the
            // removal to every page and shared list.
            _Page_Equipment.EventRemovePage = RemovePage;
            frm_Equipment.Navigate(_Page_Equipment);
            _Page_AutoControl = new Page_AutoControl();
            frm_AutoControl.Navigate(_Page_AutoControl);
            _Page_InOneGraphics = new Page_InOneGraphics();
            frm_InOneGraphics.Navigate(_Page_InOneGraphics);

            // RefreshLog clears and refills this same collection in place, so the binding never
            // has to be set again.
            list_Log.ItemsSource = CommonData._ListLog;
            RefreshLog();
        }

        #region 界面事件
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ComData.OpenCom();

            _Timer_Send = new DispatcherTimer();
            // The interval is read once here, so later changes to _iMinInterval do not reach the
            // running timer; a DispatcherTimer ticks on the UI thread, so each send runs there
            // too.
            _Timer_Send.Interval = TimeSpan.FromMilliseconds(CommonData._iMinInterval);
            _Timer_Send.Tick += (s, args) => ComData.SendBytesData();
            _Timer_Send.Start();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The timer exists only after Window_Loaded, and it is stopped first so no tick sends
            // after the port data is torn down.
            if (_Timer_Send != null) _Timer_Send.Stop();
            ComData.Destroy();
            ComData.CloseCom();
        }

        //设置串口
        private void Click_SetCom(object sender, RoutedEventArgs e)
        {
            Window_SetCom win = new Window_SetCom();
            win.Owner = this;
            win.ShowDialog();
        }

        //添加设备
        private void Click_AddChannel(object sender, RoutedEventArgs e)
        {
            Window_AddChannel win = new Window_AddChannel();
            win.Owner = this;
            win.ShowDialog();
            // Nothing is added when the dialog is closed without saving.
            if (!win._bIsSave) return;
            _Page_Equipment.AddModel(win._Model);
            _Page_AutoControl.AddModel(win._Model);
        }

        //设置设备参数
        private void Click_SetEquipmentParameter(object sender, RoutedEventArgs e)
        {
            // The field is non-null only while this modal dialog is open, so AnalysisData forwards
            // address and baud-rate replies to it only then. After the dialog closes, such replies
            // are dropped.
            _Win_SetEquipmentParameter = new Window_SetEquipmentParameter();
            _Win_SetEquipmentParameter.Owner = this;
            _Win_SetEquipmentParameter.ShowDialog();
            _Win_SetEquipmentParameter = null;
        }

        //开始记录
        private void Click_Record(object sender, RoutedEventArgs e)
        {
            string strLogName = txt_LogName.Text.Trim();
            if (string.IsNullOrEmpty(strLogName))
            {
                MessageBox.Show("Batch name cannot be empty!");
                return;
            }
            // OffLine_SearchExits returns true when the name is still free, as SQLiteTests shows
            // with an unused name and with a deleted batch.
            if (!Common_SQLite.OffLine_SearchExits(strLogName))
            {
                MessageBox.Show("Batch name already exists!");
                return;
            }

            Window_SetRecordChannel win = new Window_SetRecordChannel();
            win.Owner = this;
            win.ShowDialog();
            if (!win._bIsSave) return;

            // From here on, AnalysisComData inserts a row under this batch name for each real-time
            // reply from a listed channel.
            CommonData._ListRecordChannel = win._List_RecordChannel;
            CommonData._LogName = strLogName;
            CommonData._bIsRecord = true;
        }

        //停止记录
        private void Click_StopRecord(object sender, RoutedEventArgs e)
        {
            CommonData._bIsRecord = false;
            // The list is reloaded so the batch just recorded shows up.
            RefreshLog();
        }

        //导出批次
        private void Click_ExportLog(object sender, RoutedEventArgs e)
        {
            LogData log = list_Log.SelectedItem as LogData;
            if (log == null)
            {
                MessageBox.Show("Please select a batch!");
                return;
            }
            // An empty file path makes the export thread ask for the file.
            Window_Process win = new Window_Process(Common_SQLite.OffLine_ExportLogByBatchCount(log.LogName), log.LogName, log.LogName, "");
            win.Owner = this;
            win.ShowDialog();
        }

        //删除批次
        private void Click_RemoveLog(object sender, RoutedEventArgs e)
        {
            LogData log = list_Log.SelectedItem as LogData;
            if (log == null)
            {
                MessageBox.Show("Please select a batch!");
                return;
            }
            var result = MessageBox.Show("Batch " + log.LogName + " is about to be deleted. Are you sure?", "Tag", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.No)
                return;

            Common_SQLite.OffLine_RemoveLogByBatch(log.LogName);
            // The list is reloaded so the deleted batch disappears.
            RefreshLog();
        }
        #endregion 界面事件

        #region 事件
        /// <summary>
        /// 删除设备通道
        /// </summary>
        private void RemovePage(ChanelData model)
        {
            // Both pages drop their views first, the channel is shut down, and only then is it
            // taken out of the shared lists, so the graphics refresh draws without it.
            _Page_Equipment.RemovePage(model);
            _Page_AutoControl.RemovePage(model);
            model.ExitChanelData();
            CommonData._ListData.Remove(model);
            CommonData._ListGraphicsData.Remove(model);
            _Page_InOneGraphics.RefreshGraphics();
        }

        /// <summary>
        /// 重新读取已记录的批次
        /// </summary>
        private void RefreshLog()
        {
            // The list is cleared first, so it stays empty when no batch is stored.
            CommonData._ListLog.Clear();
            // Nothing stored gives null.
            ObservableCollection<string> listBatch = Common_SQLite.OffLine_SearchLogBatch();
            if (listBatch == null) return;
            // This overload turns the names into LogData rows carrying each batch's first and last
            // record time.
            ObservableCollection<LogData> listLog = Common_SQLite.OffLine_SearchLogBatch(listBatch);
            if (listLog == null) return;
            foreach (LogData log in listLog)
            {
                CommonData._ListLog.Add(log);
            }
        }

        /// <summary>
        /// 系统信息显示（串口线程也会调用）
        /// </summary>
        private void SystemErrorInformation(string text)
        {
            // BeginInvoke queues the update without waiting, so a caller on the port thread is
            // never blocked by the UI thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                lab_Status.Content = text;
            }));
        }

        /// <summary>
        /// 串口线程收到一帧：持有串口锁，所以交给界面线程异步解析
        /// </summary>
        private void DataInformation(byte[] byt)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // The exception is caught inside the queued action because it runs later on
                    // the UI thread, outside any try of the caller. For example, a frame shorter
                    // than its parser expects throws IndexOutOfRangeException and is logged with
                    // its bytes in hex.
                    AnalysisData(byt);
                }
                catch (Exception ex)
                {
                    Common_LogHelper.WriteLine("Analysis：" + ex.Message + " " + CommonData.byteToHexStr(byt));
                }
            }));
        }
        #endregion 事件

        #region 数据解析
        /// <summary>
        /// 解析设备应答
        /// </summary>
        private void AnalysisData(byte[] byt)
        {
            // The first byte is the device address, and the first channel with that address wins.
            ChanelData model = null;
            foreach (ChanelData ele in CommonData._ListData)
            {
                if (ele.ByteChannel == byt[0])
                {
                    model = ele;
                    break;
                }
            }
            // Address 0xFE answers the address read and write, which belong to no channel.
            if (model == null && byt[0] != 0xFE) return;

            // This is null when no channel settings window is open, so each use below checks it.
            Window_SetChannel winSetChannel = ((App)Application.Current)._Win_SetChannel;
            // The second byte is the Modbus function code: 0x03 read registers, 0x06 write one
            // register, 0x10 write several registers.
            switch (byt[1])
            {
                case 0x03:
                    if (byt[0] == 0xFE)
                    {
                        // A 2-byte answer holds one register, high byte at byt[3], and only its
                        // low byte byt[4] is passed on as the address.
                        if (byt[2] == 2 && _Win_SetEquipmentParameter != null)
                            _Win_SetEquipmentParameter.MessageGetAddress(byt[4]);
                        break;
                    }
                    // The byte count tells the replies apart. For example, 34 bytes is 17
                    // registers (0x03 to 0x13), 20 bytes is 10 registers (0x28 to 0x31) and 32
                    // bytes is 16 registers (0x14 to 0x23). Any other count is ignored.
                    switch (byt[2])
                    {
                        case 34:
                            AnalysisInitData(model, byt);
                            break;
                        case 20:
                            AnalysisBasicData(model, byt);
                            break;
                        case 32:
                            AnalysisComData(model, byt);
                            break;
                    }
                    break;
                case 0x06:
                    {
                        // A write-one reply echoes the register and value in big-endian order; for
                        // example, 00 25 00 01 gives register 0x25 and value 1.
                        int iRegister = (byt[2] << 8) | byt[3];
                        int iValue = (byt[4] << 8) | byt[5];
                        if (iRegister == 0x0000 && byt[0] == 0xFE)
                        {
                            if (_Win_SetEquipmentParameter != null) _Win_SetEquipmentParameter.MessageSetAddress((byte)iValue);
                        }
                        else if (iRegister == 0x0001)
                        {
                            if (_Win_SetEquipmentParameter != null) _Win_SetEquipmentParameter.MessageSetBautRate(iValue);
                        }
                        else if (iRegister == 0x0025 && winSetChannel != null)
                        {
                            if (iValue == 1) winSetChannel.Message("Zero calibration succeeded!");
                            else if (iValue == 2) winSetChannel.Message("Factory reset succeeded!");
                        }
                    }
                    break;
                case 0x10:
                    {
                        // A write-several reply echoes the start register and the register count,
                        // and the count tells which of the two writes to 0x0021 succeeded.
                        int iRegister = (byt[2] << 8) | byt[3];
                        int iCount = (byt[4] << 8) | byt[5];
                        // Replies from address 0xFE have no model, so the model check keeps this
                        // branch from running on them.
                        if (iRegister == 0x0021 && model != null)
                        {
                            if (iCount == 3) model._B_FlowSetSuccess = true;
                            else if (iCount == 4) model._B_FamenSetSuccess = true;
                        }
                        else if (iRegister == 0x0018 && winSetChannel != null)
                        {
                            winSetChannel.Message("Accumulated flow cleared!");
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// 初始化数据：寄存器0x03-0x13
        /// </summary>
        private void AnalysisInitData(ChanelData model, byte[] byt)
        {
            // 0x03-0x0A 序列号
            model._Str_SN = Encoding.ASCII.GetString(byt, 3, 16).Trim('\0', ' ');
            // 0x0B 气体类型
            int iFlowType = (byt[19] << 8) | byt[20];
            // Register r of this read starts at byte 3 + 2*(r - 0x03), so 0x0B lands at byte 19. A
            // gas index outside the list leaves the old gas type in place.
            if (iFlowType < CommonData._List_FlowType.Count) model._Str_FlowType = CommonData._List_FlowType[iFlowType];
            // 0x0C 单位
            int iUnit = (byt[21] << 8) | byt[22];
            // Unit codes other than 0 and 1 leave the unit unchanged.
            if (iUnit == 0) model._Str_Unit = "SCCM";
            else if (iUnit == 1) model._Str_Unit = "SLM";
            // 0x0D-0x0E 量程
            model._D_AllRange = ToInt32(byt, 23);
            // The flag is set only after every field above has been written.
            model._B_IsInit = true;
        }

        /// <summary>
        /// 基本数据：寄存器0x28-0x31
        /// </summary>
        private void AnalysisBasicData(ChanelData model, byte[] byt)
        {
            // The type takes 8 bytes (registers 0x28 to 0x2B) and the version the next 12 bytes.
            // Both have trailing NUL and space characters trimmed.
            model._Str_EquipmentType = Encoding.ASCII.GetString(byt, 3, 8).Trim('\0', ' ');
            model._Str_Version = Encoding.ASCII.GetString(byt, 11, 12).Trim('\0', ' ');
            model._B_IsReadBasic = true;
        }

        /// <summary>
        /// 实时数据：寄存器0x14-0x23
        /// </summary>
        private void AnalysisComData(ChanelData model, byte[] byt)
        {
            // 专用协议的流量为千分之一，其余为百分之一
            decimal dScale = CommonData.CheckAgreement(model._Str_EquipmentType) ? 1000 : 100;
            // The scale depends on the equipment type that AnalysisBasicData filled in. For
            // example, bytes 00 00 04 D2 (1234) give 12.34, or 1.234 for a listed
            // special-agreement type.
            model.ICurrentFlow = ToInt32(byt, 3) / dScale;
            // For example, 2534 hundredths gives 25.34 degrees.
            model.DTemperature = ToInt32(byt, 7) / 100m;
            // The high half is shifted into the upper 32 bits, and the cast to uint keeps a low
            // half at or above 0x80000000 from sign-extending. For example, a high half of 0 and a
            // low half of 0x80000000 give 2147483648, which is 2147483.648 after the division.
            long lFlowAll = ((long)ToInt32(byt, 11) << 32) | (uint)ToInt32(byt, 15);
            model.IFlowAll = lFlowAll / 1000.0;

            // 记录选中的通道
            if (CommonData._bIsRecord && CommonData._ListRecordChannel.Contains(model.ByteChannel.ToString()))
            {
                // Every value is stored as text, with the local time to the second. The channel is
                // matched by its address as a decimal string.
                Common_SQLite.OffLine_InsertLog(new ExportData(CommonData._LogName, model.ByteChannel.ToString(), model.ICurrentFlow.ToString(),
                    model.IFlowAll.ToString(), model.DTemperature.ToString(), model._Str_FlowType, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            }
        }

        /// <summary>
        /// 高字节在前的32位有符号数
        /// </summary>
        private static int ToInt32(byte[] byt, int iIndex)
        {
            // Byte iIndex is shifted into the sign bit, so FF FF FF FE reads as -2. The array must
            // hold four bytes from iIndex.
            return (byt[iIndex] << 24) | (byt[iIndex + 1] << 16) | (byt[iIndex + 2] << 8) | byt[iIndex + 3];
        }
        #endregion 数据解析
    }
}
