/*
 * Shared static state and helpers for one serial link and the application settings around it.
 * ComData owns a single SerialPort: InitConfig builds it and applies Profile.config, OpenCom and
 * CloseCom open and close it, and Destroy detaches its receive handler and mutes status messages.
 * Outgoing commands are queued in CommonData._List_Command through AddList or InsertList, and
 * SendBytesData writes the queue head on a short-lived thread. Incoming bytes build up in a buffer
 * inside the DataReceived handler, which peels CRC-checked frames of known lengths off its tail
 * and hands each one to DataInformation. CommonData.InitData has to run before ComData.InitConfig,
 * because the port timeouts are read from it and several members lock on its command list or on
 * the port.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;

namespace SmartFlow
{
    /// <summary>
    /// Every member is static, so the whole program shares one port, one receive buffer and one
    /// pair of callbacks. Members that lock on _SerialPort1 need InitConfig to have run first,
    /// because a lock on a null reference throws before any null check inside can run.
    /// </summary>
    public static class ComData
    {
        #region 委托Delegate,用于实现新的类似消息机制
        /// <summary>
        /// 帮助类型字节数组的信息更新委托定义
        /// </summary>
        /// <param name="byt">更新的字节</param>
        public delegate void HandleInterfaceUpdateDelagate(byte[] byt);
        /// <summary>
        /// 异常信息委托
        /// </summary>
        /// <param name="text">异常信息</param>
        public delegate void HandleComDataSystemMsgDelagate(string text);
        #endregion 委托Delegate,用于实现新的类似消息机制

        #region 枚举方法
        /// <summary>
        /// 硬件类型
        /// </summary>
        public enum HardwareEnum
        {
            /// <summary>
            /// 中央处理器
            /// </summary>
            Win32_Processor,
            /// <summary>
            /// 物理内存条
            /// </summary>
            Win32_PhysicalMemory,
            /// <summary>
            /// 键盘
            /// </summary>
            Win32_Keyboard,
            /// <summary>
            /// 点输入设备，包括鼠标。
            /// </summary>
            Win32_PointingDevice,
            /// <summary>
            /// 软盘驱动器
            /// </summary>
            Win32_FloppyDrive,
            /// <summary>
            /// 硬盘驱动器
            /// </summary>
            Win32_DiskDrive,
            /// <summary>
            /// 光盘驱动器
            /// </summary>
            Win32_CDROMDrive,
            /// <summary>
            /// 主板
            /// </summary>
            Win32_BaseBoard,
            /// <summary>
            /// BIOS 芯片
            /// </summary>
            Win32_BIOS,
            /// <summary>
            /// 并口
            /// </summary>
            Win32_ParallelPort,
            /// <summary>
            /// 串口
            /// </summary>
            Win32_SerialPort,
            /// <summary>
            /// 串口配置
            /// </summary>
            Win32_SerialPortConfiguration,
            /// <summary>
            /// 声卡
            /// </summary>
            Win32_SoundDevice,
            /// <summary>
            /// 主板插槽 (ISA & PCI & AGP)
            /// </summary>
            Win32_SystemSlot,
            /// <summary>
            /// USB 控制器
            /// </summary>
            Win32_USBController,
            /// <summary>
            /// 网络适配器
            /// </summary>
            Win32_NetworkAdapter,
            /// <summary>
            /// 网络适配器配置
            /// </summary>
            Win32_NetworkAdapterConfiguration,
            /// <summary>
            /// 打印机
            /// </summary>
            Win32_Printer,
            /// <summary>
            /// 打印机配置
            /// </summary>
            Win32_PrinterConfiguration,
            /// <summary>
            /// 打印机作业信息
            /// </summary>
            Win32_PrintJob,
            /// <summary>
            /// 打印机端口
            /// </summary>
            Win32_TCPIPPrinterPort,
            /// <summary>
            /// MODEM
            /// </summary>
            Win32_POTSModem,
            /// <summary>
            /// MODEM 端口
            /// </summary>
            Win32_POTSModemToSerialPort,
            /// <summary>
            /// 显示器
            /// </summary>
            Win32_DesktopMonitor,
            /// <summary>
            /// 显卡
            /// </summary>
            Win32_DisplayConfiguration,
            /// <summary>
            /// 显卡配置
            /// </summary>
            Win32_DisplayControllerConfiguration,
            /// <summary>
            /// 显卡细节。
            /// </summary>
            Win32_VideoController,
            /// <summary>
            /// 显卡支持的显示模式。
            /// </summary>
            Win32_VideoSettings,
            /// <summary>
            /// 时区
            /// </summary>
            Win32_TimeZone,
            /// <summary>
            /// 驱动程序
            /// </summary>
            Win32_SystemDriver,
            /// <summary>
            /// 磁盘分区
            /// </summary>
            Win32_DiskPartition,
            /// <summary>
            /// 逻辑磁盘
            /// </summary>
            Win32_LogicalDisk,
            /// <summary>
            /// 逻辑磁盘所在分区及始末位置。
            /// </summary>
            Win32_LogicalDiskToPartition,
            /// <summary>
            /// 逻辑内存配置
            /// </summary>
            Win32_LogicalMemoryConfiguration,
            /// <summary>
            /// 系统页文件信息
            /// </summary>
            Win32_PageFile,
            /// <summary>
            /// 页文件设置
            /// </summary>
            Win32_PageFileSetting,
            /// <summary>
            /// 系统启动配置
            /// </summary>
            Win32_BootConfiguration,
            /// <summary>
            /// 计算机信息简要
            /// </summary>
            Win32_ComputerSystem,
            /// <summary>
            /// 操作系统信息
            /// </summary>
            Win32_OperatingSystem,
            /// <summary>
            /// 系统启动程序
            /// </summary>
            Win32_StartupCommand,
            /// <summary>
            /// 系统安装的服务
            /// </summary>
            Win32_Service,
            /// <summary>
            /// 系统管理组
            /// </summary>
            Win32_Group,
            /// <summary>
            /// 系统组帐号
            /// </summary>
            Win32_GroupUser,
            /// <summary>
            /// 用户帐号
            /// </summary>
            Win32_UserAccount,
            /// <summary>
            /// 进程
            /// </summary>
            Win32_Process,
            /// <summary>
            /// 进程线程
            /// </summary>
            Win32_Thread,
            /// <summary>
            /// 共享
            /// </summary>
            Win32_Share,
            /// <summary>
            /// 网络客户端
            /// </summary>
            Win32_NetworkClient,
            /// <summary>
            /// 网络协议
            /// </summary>
            Win32_NetworkProtocol,

            /// <summary>
            /// Each enum name is passed as text into the WMI query in MulGetHardwareInfo, so every
            /// name must match a WMI class name exactly. For PnP entities, serial devices carry
            /// names like "USB Serial Port (COM3)", which the query's filter picks out.
            /// </summary>
            Win32_PnPEntity,
        }
        #endregion 枚举方法

        #region 从数据库中加载的信息
        /// <summary>
        /// 选择配置界面：流量模拟器中使用
        /// </summary>
        public static string _StrUse { get; set; }
        /// <summary>
        /// COM口名字
        /// </summary>
        public static string _ComPort { get; set; }
        /// <summary>
        /// 销毁状态
        /// </summary>
        public static bool _bIsDestroy { get; set; }
        /// <summary>
        /// COM是否打开
        /// </summary>
        public static bool _bIsOpen
        {
            // Reading this property is not free of side effects. Unless Destroy has run or
            // CommonData._bIsLoaded is false, every read reports the port state through
            // SystemErrorInformation, including the connected case. It returns true only when the
            // configured name is among the ports the system lists now and that port is open.
            get
            {
                // This is the same lock object used by OpenCom, CloseCom, Destroy and the receive
                // handler, whose sender is this port. A status check therefore waits while a
                // received frame is being parsed.
                lock (_SerialPort1)
                {
                    //读取当前连接了的可用串口名字。
                    string[] strPortName = System.IO.Ports.SerialPort.GetPortNames();
                    // With no serial ports on the machine at all, the result is false before the
                    // port object is looked at.
                    if (strPortName.Length == 0)
                    {
                        // SystemErrorInformation is invoked without a null check, so a handler
                        // must be assigned before CommonData._bIsLoaded becomes true.
                        if (!_bIsDestroy)
                            if (CommonData._bIsLoaded) SystemErrorInformation("Current system has no COM！");
                        return false;
                    }

                    if (_SerialPort1 == null)
                    {
                        if (!_bIsDestroy)
                            if (CommonData._bIsLoaded) SystemErrorInformation("COM is no exists！");
                        return false;
                    }

                    if (string.IsNullOrEmpty(_SerialPort1.PortName))
                    {
                        if (!_bIsDestroy)
                            if (CommonData._bIsLoaded) SystemErrorInformation("You haven't choice any COM！");
                        return false;
                    }

                    // The configured name is matched exactly and case-sensitively against the live
                    // list, so "com3" does not match "COM3".
                    bool blFind = false;
                    foreach (string strTemp in strPortName)
                    {
                        if (_SerialPort1.PortName == strTemp)
                        {
                            blFind = true;
                            break;
                        }
                    }

                    //判断是否有效的端口
                    if (!blFind)
                    {
                        if (!_bIsDestroy)
                            if (CommonData._bIsLoaded) SystemErrorInformation("Invalid COM");
                        return false;
                    }

                    // This is the only path that returns true: the name exists and the port is
                    // open.
                    if (_SerialPort1.IsOpen)
                    {
                        if (!_bIsDestroy)
                            if (CommonData._bIsLoaded) SystemErrorInformation(_SerialPort1.PortName + " is connected！");
                        return true;
                    }

                    // The port exists but is closed, for example before OpenCom or after CloseCom.
                    if (!_bIsDestroy)
                        if (CommonData._bIsLoaded) SystemErrorInformation(_SerialPort1.PortName + " is disConnected！");
                    return false;
                }
            }
        }

        /// <summary>
        /// 适用的协议
        /// </summary>
        public static string _StrAgreement { get; set; }
        /// <summary>
        /// 进制
        /// </summary>
        public static string _StrBase { get; set; }
        /// <summary>
        /// 协议符合流
        /// </summary>
        public static string _ComSplit { get; set; }
        /// <summary>
        /// 当前信号
        /// </summary>
        public static string _StrLine { get; set; }
        /// <summary>
        /// 当前选择
        /// </summary>
        public static string _Type { get; set; }
        /// <summary>
        /// 图片文件
        /// </summary>
        public static string _ImageFile { get; set; }
        #endregion 从数据库中加载的信息

        #region 内存对象.
        /// <summary>
        /// RTS电信号
        /// </summary>
        public static bool _bRTS = false;
        /// <summary>
        /// DTR电信号
        /// </summary>
        public static bool _bDTR = false;
        /// <summary>
        /// 内存对象
        /// </summary>
        public static SerialPort _SerialPort1 = null;
        #endregion.内存对象.

        #region 通信信息
        /// <summary>
        /// 通讯的波特率
        /// </summary>
        public static List<string> _ListComBaudRate = new List<string>() { "4800", "9600", "14400", "19200", "38400", "56000", "57600", "115200" };
        /// <summary>
        /// 通讯的数据位
        /// </summary>
        public static List<string> _ListComDataBits = new List<string>() { "5", "6", "7", "8" };
        /// <summary>
        /// 通讯的校验位
        /// </summary>
        public static List<string> _ListComParity = new List<string>() { "None", "Odd", "Even", "Mark", "Space" };
        /// <summary>
        /// 通讯的停止位
        /// </summary>
        public static List<string> _ListComStopBits = new List<string>() { "1", "2" };
        /// <summary>
        /// 通讯的数据日志长度
        /// </summary>
        public static List<int> _ListMessageLength = new List<int>() { 7, 8, 9, 10, 25, 37, 39 };

        #endregion 通信信息

        #region 委托
        /// <summary>
        /// 消息处理委托
        /// </summary>
        public static HandleInterfaceUpdateDelagate DataInformation;
        /// <summary>
        /// 系统异常信息提示
        /// </summary>
        public static HandleComDataSystemMsgDelagate SystemErrorInformation;
        #endregion 委托

        #region 函数
        /// <summary>
        /// 获取硬件数据
        /// </summary>
        /// <param name="hardType">硬件类型</param>
        /// <param name="propKey">数据键名称</param>
        public static string[] MulGetHardwareInfo(HardwareEnum hardType, string propKey)
        {
            // Results are collected here and copied into an array once the search has finished
            // without error.
            List<string> strs = new List<string>();
            try
            {
                // The enum value is turned into its name, giving a query such as "select * from
                // Win32_PnPEntity where Name like '%(COM%' ". The WQL LIKE with % wildcards keeps
                // only objects whose Name contains "(COM".
                using (System.Management.ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from " + hardType + " where Name like '%(COM%' "))
                {
                    var hardInfos = searcher.Get();
                    foreach (ManagementBaseObject hardInfo in hardInfos)
                    {
                        // If a matched object has no value for propKey, ToString throws and the
                        // whole call falls to the catch and returns null, not a partial list.
                        strs.Add(hardInfo.Properties[propKey].Value.ToString());
                    }
                }
                // When nothing matches, the result is an empty array. Callers must handle both an
                // empty array and null.
                return strs.ToArray();
            }
            catch (System.Exception ex)
            {
                // The failure is only logged. The caller sees null and receives no exception.
                Common_LogHelper.WriteLine("Check COM：" + ex.Message);
                return null;
            }
            finally
            {
                strs = null;
            }
        }
        /// <summary>
        /// 初始化配置
        /// </summary>
        public static void InitConfig()
        {
            // Clearing the flag turns status messages back on for the property getter.
            _bIsDestroy = false;
            // _StrUse is emptied just before it is used as a key prefix, so within this method
            // every key resolves to its bare name, such as "ComPort" or "RTS电信号".
            _StrUse = "";
            _StrAgreement = "字符";
            _ComPort = "COM1";
            // A new port object is created and subscribed on every call. The defaults below (COM1,
            // 9600 baud, 8 data bits, no parity, 1 stop bit) apply when no config file or key
            // overrides them.
            _SerialPort1 = new SerialPort();
            _SerialPort1.DataReceived += new SerialDataReceivedEventHandler(_SerialPort1_DataReceived);
            _SerialPort1.PortName = "COM1";
            _SerialPort1.BaudRate = 9600;
            _SerialPort1.DataBits = 8;
            _SerialPort1.Parity = Parity.None;
            _SerialPort1.StopBits = StopBits.One;
            _SerialPort1.RtsEnable = _bRTS;
            _SerialPort1.DtrEnable = _bDTR;
            // The timeouts come from CommonData._iTimeout, so CommonData.InitData and
            // CommonData.InitConfig must run first. Otherwise the value is whatever that property
            // holds at this point.
            _SerialPort1.ReadTimeout = CommonData._iTimeout;
            _SerialPort1.WriteTimeout = CommonData._iTimeout;
            _SerialPort1.ReadBufferSize = 4096;
            _SerialPort1.WriteBufferSize = 4096;

            // The path is built from the current working directory, not the executable's folder.
            // When the file is missing, the defaults above stand and the log helper is not
            // initialised by this method.
            string strFilePath = Directory.GetCurrentDirectory() + @"\" + "Profile.config";
            if (!File.Exists(strFilePath))
            {
            }
            else
            {
                ExeConfigurationFileMap configMap = new ExeConfigurationFileMap();
                configMap.ExeConfigFilename = strFilePath;
                System.Configuration.Configuration cfa = ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);
                bool blRes;
                //日志文件名
                if (cfa.AppSettings.Settings["LogFileName"] != null)
                {
                    string strTemp = cfa.AppSettings.Settings["LogFileName"].Value;
                    // An empty value leaves the existing CommonData._LogFile name, which defaults
                    // to "Log". Init_LogHelper is called either way.
                    if (!string.IsNullOrEmpty(strTemp)) CommonData._LogFile = strTemp;
                }
                Common_LogHelper.Init_LogHelper(CommonData._LogFile);

                //RTS电信号
                if (cfa.AppSettings.Settings[_StrUse + "RTS电信号"] != null)
                {
                    string strRTS = cfa.AppSettings.Settings[_StrUse + "RTS电信号"].Value;
                    if (!string.IsNullOrEmpty(strRTS))
                    {
                        // Values that are not "true" or "false" are ignored. The flags are applied
                        // to the port once both are read.
                        if (bool.TryParse(strRTS, out blRes))
                            _bRTS = Convert.ToBoolean(strRTS);
                    }
                }
                //DTR电信号
                if (cfa.AppSettings.Settings[_StrUse + "DTR电信号"] != null)
                {
                    string strDTR = cfa.AppSettings.Settings[_StrUse + "DTR电信号"].Value;
                    if (!string.IsNullOrEmpty(strDTR))
                    {
                        if (bool.TryParse(strDTR, out blRes))
                            _bDTR = Convert.ToBoolean(strDTR);
                    }
                }
                // Until these two lines run, the port keeps the RTS and DTR flags it was given
                // when it was built, which may differ from the config.
                _SerialPort1.RtsEnable = _bRTS;
                _SerialPort1.DtrEnable = _bDTR;
                //适用协议
                if (cfa.AppSettings.Settings[_StrUse + "协议"] != null)
                {
                    // When the key is absent or empty, the protocol keeps the default set at the
                    // top of this method.
                    string strAgreement = cfa.AppSettings.Settings[_StrUse + "协议"].Value;
                    if (!string.IsNullOrEmpty(strAgreement))
                    {
                        _StrAgreement = strAgreement;
                    }
                }

                //Base
                if (cfa.AppSettings.Settings[_StrUse + "Base"] != null)
                {
                    // _StrBase and _ComSplit get no default here. When their keys are absent or
                    // empty, they keep whatever value they already had.
                    string strBase = cfa.AppSettings.Settings[_StrUse + "Base"].Value;
                    if (!string.IsNullOrEmpty(strBase)) _StrBase = strBase;
                }

                //拆分标识
                if (cfa.AppSettings.Settings[_StrUse + "ComSplit"] != null)
                {
                    string strComSplit = cfa.AppSettings.Settings[_StrUse + "ComSplit"].Value;
                    if (!string.IsNullOrEmpty(strComSplit)) _ComSplit = strComSplit;
                }

                //端口号
                if (cfa.AppSettings.Settings[_StrUse + "ComPort"] != null)
                {
                    // The public _ComPort and the port's own PortName are updated together so they
                    // stay in step. The port was just created and is closed, so changing its name
                    // here is allowed.
                    string strComPort = cfa.AppSettings.Settings[_StrUse + "ComPort"].Value;
                    if (!string.IsNullOrEmpty(strComPort))
                    {
                        _ComPort = strComPort;
                        _SerialPort1.PortName = strComPort;
                    }
                }
                //串口校验位
                if (cfa.AppSettings.Settings[_StrUse + "COM Port check bit"] != null)
                {
                    string strComParity = cfa.AppSettings.Settings[_StrUse + "COM Port check bit"].Value;
                    if (!string.IsNullOrEmpty(strComParity))
                    {
                        // The value must match a list entry exactly. For example, "odd" is
                        // rejected and parity stays None.
                        string strFind = ComData._ListComParity.Find(str => str == strComParity);
                        if (!string.IsNullOrEmpty(strFind))
                        {
                            switch (strFind)
                            {
                                case "None": _SerialPort1.Parity = Parity.None; break;
                                case "Odd": _SerialPort1.Parity = Parity.Odd; break;
                                case "Even": _SerialPort1.Parity = Parity.Even; break;
                                case "Mark": _SerialPort1.Parity = Parity.Mark; break;
                                case "Space": _SerialPort1.Parity = Parity.Space; break;
                                default: _SerialPort1.Parity = Parity.None; break;
                            }
                        }
                    }
                }
                //串口停止位
                if (cfa.AppSettings.Settings[_StrUse + "COM Port stop bit"] != null)
                {
                    string strComStopBits = cfa.AppSettings.Settings[_StrUse + "COM Port stop bit"].Value;
                    if (!string.IsNullOrEmpty(strComStopBits))
                    {
                        // Only "1" and "2" are accepted, so a value such as "1.5" leaves the
                        // default of one stop bit.
                        string strFind = ComData._ListComStopBits.Find(str => str == strComStopBits);
                        if (!string.IsNullOrEmpty(strFind))
                        {
                            switch (strFind)
                            {
                                case "1": _SerialPort1.StopBits = StopBits.One; break;
                                case "2": _SerialPort1.StopBits = StopBits.Two; break;
                                default: _SerialPort1.StopBits = StopBits.One; break;
                            }
                        }
                    }
                }
                //串口波特率
                if (cfa.AppSettings.Settings[_StrUse + "COM Port Baud Rate"] != null)
                {
                    string strComBaudRate = cfa.AppSettings.Settings[_StrUse + "COM Port Baud Rate"].Value;
                    if (!string.IsNullOrEmpty(strComBaudRate))
                    {
                        // Only the listed rates are accepted. For example, "115200" is applied,
                        // while "230400" is ignored and 9600 stays.
                        string strFind = ComData._ListComBaudRate.Find(str => str == strComBaudRate);
                        if (!string.IsNullOrEmpty(strFind))
                            _SerialPort1.BaudRate = Convert.ToInt32(strComBaudRate);
                    }
                }
                //串口数据位
                if (cfa.AppSettings.Settings[_StrUse + "COM Port data bit"] != null)
                {
                    string strComDataBits = cfa.AppSettings.Settings[_StrUse + "COM Port data bit"].Value;
                    if (!string.IsNullOrEmpty(strComDataBits))
                    {
                        // Values outside 5 to 8 are ignored, keeping 8 data bits.
                        string strFind = ComData._ListComDataBits.Find(str => str == strComDataBits);
                        if (!string.IsNullOrEmpty(strFind))
                            _SerialPort1.DataBits = Convert.ToInt32(strComDataBits);
                    }
                }
            }
        }
        /// <summary>
        /// 销毁
        /// </summary>
        public static void Destroy()
        {
            // Removing a new delegate built from the same static method detaches the existing
            // subscription, because delegates compare equal by target and method. The port itself
            // is not closed here.
            lock (_SerialPort1)
            {
                if (_SerialPort1 != null)
                    //事件控制
                    _SerialPort1.DataReceived -= new SerialDataReceivedEventHandler(_SerialPort1_DataReceived);
            }
            // From now on, the _bIsOpen getter stays silent until InitConfig or OpenCom clears the
            // flag.
            _bIsDestroy = true;
        }
        /// <summary>
        /// 启用串口
        /// </summary>
        public static void OpenCom()
        {
            // Clearing the flag first lets status messages flow again even when the method returns
            // early.
            _bIsDestroy = false;
            lock (_SerialPort1)
            {
                // Nothing happens if the port has no name. No message is shown in that case.
                if (_SerialPort1 == null) return;
                if (string.IsNullOrEmpty(_SerialPort1.PortName)) return;
                // Dropping the buffered length discards any partial frame left over from an
                // earlier session, so old bytes cannot join new ones.
                iLength = 0;
                // If the port is already open, the method does nothing and reports nothing.
                if (!_SerialPort1.IsOpen)
                {
                    string[] strPortName = System.IO.Ports.SerialPort.GetPortNames();
                    if (strPortName.Length == 0)
                    {
                        if (CommonData._bIsLoaded) SystemErrorInformation("Current system has no COM！");
                        return;
                    }

                    // The flag starts true and is cleared once the name is found, so here true
                    // means the configured port is missing.
                    bool blFind = true;
                    foreach (string strTemp in strPortName)
                    {
                        if (_SerialPort1.PortName == strTemp)
                        {
                            blFind = false;
                            break;
                        }
                    }

                    //判断是否有效的端口
                    if (blFind)
                    {
                        if (CommonData._bIsLoaded) SystemErrorInformation(_SerialPort1.PortName + " has no exists！");
                        return;
                    }

                    try
                    {
                        // Success is reported through SystemErrorInformation too, since that
                        // delegate carries every status text.
                        _SerialPort1.Open();
                        if (CommonData._bIsLoaded)
                        {
                            SystemErrorInformation(_SerialPort1.PortName + " is connected！");
                        }
                    }
                    catch (Exception ex)
                    {
                        Common_LogHelper.WriteLine(ex.Message + " COM is failure！");
                        // CloseCom takes the same lock this thread already holds. Monitor locks
                        // can be taken again by the thread that owns them, so this call does not
                        // deadlock.
                        CloseCom();
                        if (CommonData._bIsLoaded) SystemErrorInformation(ex.Message + " COM is failure！");
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// 发送命令
        /// </summary>
        public static void SendBytesData()
        {
            // Each call starts a new thread that sends at most one queued command, and the caller
            // does not wait for it. Several quick calls can start threads that then take turns on
            // the _List_Command lock, each sending the current head.
            Thread thread = new Thread(new ThreadStart(() => ThreadSendData()));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

        }
        /// <summary>
        /// 发送串口数据
        /// </summary>
        private static void ThreadSendData()
        {
            // The lock needs CommonData.InitData to have created the list. AddList and InsertList
            // use the same lock, so a command cannot be added while the head is written and
            // removed.
            lock (CommonData._List_Command)
            {
                if (CommonData._List_Command == null) return;
                if (CommonData._List_Command.Count <= 0) return;
                //读取当前连接了的可用串口名字。
                string[] strPortName = System.IO.Ports.SerialPort.GetPortNames();
                // Every early return leaves the queue untouched, so the same head is tried again
                // on the next call.
                if (strPortName.Length == 0)
                {
                    return;
                }

                if (_SerialPort1 == null) return;
                if (string.IsNullOrEmpty(_SerialPort1.PortName)) return;
                if (!_SerialPort1.IsOpen) return;

                try
                {
                    // The head is written in full and removed only after Write returns. If Write
                    // throws, for example after WriteTimeout, the command stays at the head for
                    // the next attempt and the error is only logged.
                    _SerialPort1.Write(CommonData._List_Command[0], 0, CommonData._List_Command[0].Length);
                    CommonData._List_Command.RemoveAt(0);
                }
                catch (Exception ex)
                {
                    //处理废除数据
                    Common_LogHelper.WriteLine("COM：" + ex.Message);
                }
            }
        }
        /// <summary>
        /// Bytes not yet consumed sit from index 0 up to iLength. Frames are matched against the
        /// end of this region.
        /// </summary>
        private static byte[] buf_DataReceived = new byte[4096];
        /// <summary>
        /// Count of buffered bytes. It is reset by OpenCom, CloseCom and the receive handler.
        /// </summary>
        private static int iLength = 0;
        /// <summary>
        /// Counts receive events in a row that found no frame. At 3, the next miss throws the
        /// buffer away.
        /// </summary>
        private static int iValidCount = 0;
        /// <summary>
        /// 接收数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void _SerialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // The sender is _SerialPort1, so this lock is shared with OpenCom, CloseCom, Destroy
            // and the _bIsOpen getter. The handler runs on a thread other than the UI thread.
            SerialPort sp = (SerialPort)sender;
            lock (sp)
            {
                try
                {
                    int iBytes = sp.BytesToRead;
                    // The event can fire with nothing to read, when an earlier call already took the
                    // bytes; the partial frame in the buffer is kept.
                    if (iBytes <= 0)
                    {
                        return;
                    }
                    // New data that would push the buffer past 1024 bytes discards what is held.
                    // For example, with 1000 bytes held and 30 arriving, 1030 > 1024, so the 1000
                    // are dropped and the 30 are stored from index 0.
                    if (iLength + iBytes > 1024)
                    {
                        iLength = 0;
                    }
                    // Read may return fewer bytes than were reported, so only those are counted.
                    iBytes = sp.Read(buf_DataReceived, iLength, iBytes);
                    // If Read returns nothing, iLength stays unchanged, so buffered bytes wait for
                    // the next event.
                    if (iBytes <= 0) return;
                    iLength += iBytes;
                    //判断是否数据量达到标准，如果未到直接返回.
                    if (iLength < 2) return;

                    // Each pass tries the lengths in _ListMessageLength against the last bytes of
                    // the buffer. With 10 bytes held, it checks the last 7, then the last 8, 9 and
                    // 10, and stops at 25 because only 10 bytes are present. The scan breaks at
                    // the first length that is too long, so the list must stay in ascending order,
                    // and the shortest matching length wins.
                    while (iLength >= 2)
                    {
                        bool blFind = false;
                        foreach (int iMessageLength in _ListMessageLength)
                        {
                            // A length under 2 leaves no room for the two CRC bytes, so it ends
                            // the scan.
                            if (iMessageLength < 2) break;
                            if (iLength < iMessageLength) break;

                            byte[] bytBuf = new byte[iMessageLength];
                            //这里要做一个计数的操作
                            Array.Copy(buf_DataReceived, iLength - iMessageLength, bytBuf, 0, iMessageLength);
                            // The CRC covers every byte except the last two, which hold the
                            // checksum low byte first.
                            uint iFcs = CRC.crc16tablefast(bytBuf, (uint)iMessageLength - 2);
                            // BitConverter follows machine byte order, so on little-endian hosts
                            // bytCRC[0] is the low byte of the CRC. That byte must match the
                            // second-to-last frame byte.
                            byte[] bytCRC = BitConverter.GetBytes(iFcs);
                            Byte chrL = bytCRC[0];
                            Byte chrH = bytCRC[1];
                            if (chrL == bytBuf[iMessageLength - 2] && chrH == bytBuf[iMessageLength - 1])
                            {
                                // Each matched frame refreshes the shared receive time.
                                CommonData._DT_ReceiveTime = DateTime.Now;

                                blFind = true;
                                // Shrinking iLength removes the matched frame from the tail and
                                // keeps the bytes before it. The next pass then looks for a frame
                                // that ends where this one began.
                                iLength -= iMessageLength;
                                //从缓冲区清除
                                DataInformation(bytBuf);

                                ChanelData findChanelData = null;
                                // The frame's first byte selects the channel. Only the first
                                // channel whose ByteChannel equals it gets its LastTime updated.
                                foreach (var ele in CommonData._ListData)
                                {
                                    if (ele.ByteChannel == bytBuf[0])
                                    {
                                        findChanelData = ele;
                                        break;
                                    }
                                }
                                if (findChanelData == null)
                                {
                                    // Whether or not a channel matched, the length scan ends after
                                    // the first valid frame, and the outer loop decides what to do
                                    // next.
                                    break;
                                }
                                findChanelData.LastTime = System.DateTime.Now;
                                break;
                            }
                        }

                        // When the whole buffer has been consumed, the miss counter and receive
                        // time are reset and the event is finished.
                        if (iLength == 0)
                        {
                            iValidCount = 0;
                            CommonData._DT_ReceiveTime = DateTime.Now;
                            return;
                        }
                        // After a match with bytes still left, the loop runs again on the shorter
                        // buffer.
                        if (blFind) continue;//继续处理剩余数据.
                        else
                        {
                            //处理无效数据,逐渐递减，防止丢数据
                            if (iValidCount >= 3 || iLength >= 1024)
                            {
                                //进行丢数据处理
                                iLength = 0;
                                // Trace: misses take iValidCount from 0 to 1, 2 and 3, and the
                                // fourth miss in a row discards the buffer. A buffer of 1024 bytes
                                // or more is discarded at once.
                                iValidCount = 0;
                                CommonData._DT_ReceiveTime = DateTime.Now;
                                return;
                            }
                            // The unmatched bytes are kept so that bytes from a later event can
                            // complete a frame at the tail.
                            iValidCount++;
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Read errors and exceptions thrown from DataInformation end up here. The
                    // buffer and counters are left as they were.
                    if (CommonData._bIsLoaded) SystemErrorInformation(ex.Message);
                    return;
                }
            }
        }
        /// <summary>
        /// 关闭串口
        /// </summary>
        public static void CloseCom()
        {
            //串口通讯内存对象
            lock (_SerialPort1)
            {
                // Close is called only when a named port is open, and the buffered length is
                // cleared in every case. Failures are logged and not reported to the user.
                try
                {
                    //检查端口有窗口
                    if (null != _SerialPort1)
                        if (!string.IsNullOrEmpty(_SerialPort1.PortName))
                            if (_SerialPort1.IsOpen)
                            {
                                _SerialPort1.Close();
                            }
                    // A partial frame received before the close is never joined to data received
                    // after a reopen.
                    iLength = 0;
                }
                catch (Exception ex)
                {
                    Common_LogHelper.WriteLine(ex.Message);
                }
            }
        }
        #endregion 函数
    }

    /// <summary>
    /// Holds program-wide settings and collections. InitData sets defaults and creates the
    /// collections, InitConfig overlays values from Profile.config, and Destroy empties the
    /// collections. _List_Command is the queue that ComData's send thread drains from the front.
    /// </summary>
    public static class CommonData
    {
        /// <summary>
        /// 通讯库
        /// </summary>
        public static ObservableCollection<byte[]> _List_Command = null;
        /// <summary>
        /// This is set when the type is first used. The receive handler refreshes it on every
        /// matched frame, when the buffer empties and when data is thrown away.
        /// </summary>
        public static DateTime _DT_ReceiveTime = System.DateTime.Now;
        /// <summary>
        /// 定时再次采集时间
        /// </summary>
        public static int _iInterval { get; set; }
        /// <summary>
        /// 最小发送间隔
        /// </summary>
        public static int _iMinInterval { get; set; }
        /// <summary>
        /// 是否是特殊协议
        /// </summary>
        public static bool _bIsSpecialAgreement = false;
        /// <summary>
        /// 特殊协议名称
        /// </summary>
        public static string _Str_SpecialAgreement = "";
        /// <summary>
        /// 是否记录数据
        /// </summary>
        public static bool _bIsRecord { get; set; }
        /// <summary>
        /// 系统超时时间MS
        /// </summary>
        public static int _iTimeout { get; set; }

        /// <summary>
        /// 标签名字
        /// </summary>
        public static string _LogName { get; set; }
        /// <summary>
        /// 日志时间长度
        /// </summary>
        public static double _LogTimeLength { get; set; }
        /// <summary>
        /// 加载数据库信息的标识
        /// </summary>
        public static bool _bIsLoaded { get; set; }

        #region 从数据库中加载的信息
        /// <summary>
        /// 端口
        /// </summary>
        public static string _ComPort = "COM1";
        /// <summary>
        /// 波特率
        /// </summary>
        public static int _ComBaudRate = 9600;
        /// <summary>
        /// 数据位
        /// </summary>
        public static int _ComDataBits = 8;
        /// <summary>
        /// 校验位
        /// </summary>
        public static string _ComParity = "None";
        /// <summary>
        /// 停止位
        /// </summary>
        public static string _ComStopBits = "One";
        /// <summary>
        /// 日志文件
        /// </summary>
        public static string _LogFile = "Log";
        /// <summary>
        /// 最大电压信息
        /// </summary>
        public static double _dMaxData = 10;
        /// <summary>
        /// 最小电压信息
        /// </summary>
        public static double _dMinData = 0.01;
        #endregion 从数据库中加载的信息

        #region 系统数据库
        /// <summary>
        /// InitData assigns a new instance, and the property is null until then.
        /// </summary>
        public static SystemData _SystemData { get; set; }
        /// <summary>
        /// 流量单位
        /// </summary>
        public static ObservableCollection<string> _List_FlowType = new ObservableCollection<string>() { "Air", "Ar", "CO2", "He", "H2", "CH4", "N2", "O2", "CO" };

        #endregion 系统数据库

        /// <summary>
        /// 单一数据颜色
        /// </summary>
        public static ObservableCollection<System.Windows.Media.Brush> _List_Color { get; set; }

        /// <summary>
        /// 记录通道数据库
        /// </summary>
        public static ObservableCollection<string> _ListRecordChannel { get; set; }

        /// <summary>
        /// 系统日志信息
        /// </summary>
        public static ObservableCollection<LogData> _ListLog { get; set; }

        /// <summary>
        /// 日志数据
        /// </summary>
        public static ObservableCollection<ChanelData> _ListData { get; set; }
        /// <summary>
        /// 图表数据
        /// </summary>
        public static ObservableCollection<ChanelData> _ListGraphicsData { get; set; }
        /// <summary>
        /// 检查通讯协议
        /// </summary>
        /// <param name="strTemp"></param>
        /// <returns></returns>
        public static bool CheckAgreement(string strTemp)
        {
            // With no special protocol list configured, the answer is always false. The result is
            // also stored in _bIsSpecialAgreement, so this call changes shared state.
            if (string.IsNullOrEmpty(_Str_SpecialAgreement))
            {
                _bIsSpecialAgreement = false;
            }
            else
            {
                // The configured value is a comma-separated list. A null strTemp throws once this
                // branch is reached.
                string[] strs = _Str_SpecialAgreement.Split(',');
                if (strs.Length > 0)
                {
                    // The whole configured text is compared first, then each item in turn, with
                    // case and surrounding spaces ignored. For example, with "ProtoA, ProtoB"
                    // configured, " protob " matches the second item and the result is true.
                    if (strTemp.Trim().ToLower() == _Str_SpecialAgreement.Trim().ToLower())
                    {
                        _bIsSpecialAgreement = true;
                    }
                    else
                    {
                        bool blResult = false;
                        foreach (string tempStr in strs)
                        {
                            if (tempStr.Trim().ToLower() == strTemp.Trim().ToLower())
                            {
                                blResult = true;
                                break;
                            }
                        }
                        _bIsSpecialAgreement = blResult;
                    }
                }
            }
            return _bIsSpecialAgreement;
        }
        /// <summary>
        /// 初始化数据
        /// </summary>
        public static void InitData()
        {
            // Defaults in milliseconds: a 50 ms interval, a 100 ms minimum interval and a 5000 ms
            // timeout. CommonData.InitConfig may raise or replace them.
            _iInterval = 50;
            _iMinInterval = 100;
            _iTimeout = 5000;
            // The command queue is created here. ComData.ThreadSendData, AddList and InsertList
            // all lock on it, so this must run before any of them.
            _List_Command = new ObservableCollection<byte[]>();
            _SystemData = new SystemData();
            _ListRecordChannel = new ObservableCollection<string>();
            _ListLog = new ObservableCollection<LogData>();
            _ListData = new ObservableCollection<ChanelData>();
            _ListGraphicsData = new ObservableCollection<ChanelData>();
            //像素添加
            _List_Color = new ObservableCollection<System.Windows.Media.Brush>() { System.Windows.Media.Brushes.Red, System.Windows.Media.Brushes.Orange, System.Windows.Media.Brushes.Yellow, System.Windows.Media.Brushes.Green, System.Windows.Media.Brushes.Cyan, System.Windows.Media.Brushes.Blue, System.Windows.Media.Brushes.Purple, System.Windows.Media.Brushes.Black, System.Windows.Media.Brushes.Gray, System.Windows.Media.Brushes.Pink };
            _bIsRecord = false;
            // While this stays false, the _bIsOpen getter, OpenCom and the receive handler send no
            // status messages. Something else has to set it to true.
            _bIsLoaded = false;
        }
        /// <summary>
        /// 析构
        /// </summary>
        public static void Destroy()
        {
            // The collections are emptied but kept, so they can still be filled after this call.
            // The palette is also cleared and is rebuilt only by InitData.
            _List_Command.Clear();
            _ListRecordChannel.Clear();
            _ListLog.Clear();
            _ListData.Clear();
            _ListGraphicsData.Clear();
            _List_Color.Clear();
        }

        /// <summary>
        /// 插入数据
        /// </summary>
        public static void InsertList(byte[] byt)
        {
            // The command goes to the front, so the next send thread writes it first. Unlike
            // AddList, there is no duplicate check and no size limit. Reading _bIsOpen may also
            // post a status message.
            if (ComData._bIsOpen)
                lock (_List_Command)
                    _List_Command.Insert(0, byt);
        }
        /// <summary>
        /// 添加数据
        /// </summary>
        public static void AddList(byte[] byt)
        {
            // Commands are dropped, with no message, while the port is not open.
            if (ComData._bIsOpen)
            {
                // The send thread removes the head under the same lock.
                lock (_List_Command)
                {
                    //判断是否重复
                    foreach (byte[] d in _List_Command)
                    {
                        // Duplicates are found by comparing hex strings, so two arrays with the
                        // same bytes count as the same command.
                        string str = byteToHexStr(d);
                        string strTemp = byteToHexStr(byt);
                        if (str == strTemp) return;
                    }
                    // The limit check comes after the duplicate check. With 1000 items queued, one
                    // more is still added, giving 1001, and only then are new commands refused.
                    if (_List_Command.Count > 1000) return;
                    _List_Command.Add(byt);
                }
            }
        }
        /// <summary>
        /// 从XML中加载的数据
        /// </summary>
        public static void InitConfig()
        {
            // The same working-directory path as ComData.InitConfig is used. If the file is
            // missing, the InitData defaults stand.
            string strFilePath = Directory.GetCurrentDirectory() + @"\" + "Profile.config";
            if (!File.Exists(strFilePath))
            {
            }
            else
            {
                ExeConfigurationFileMap configMap = new ExeConfigurationFileMap();
                configMap.ExeConfigFilename = strFilePath;
                System.Configuration.Configuration cfa = ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);

                //特殊的协议
                if (cfa.AppSettings.Settings["Special Agreement"] != null)
                {
                    // The value is stored as written, and an empty string turns off
                    // special-protocol matching in CheckAgreement.
                    _Str_SpecialAgreement = cfa.AppSettings.Settings["Special Agreement"].Value;
                }
                if (cfa.AppSettings.Settings["Interval"] != null)
                {
                    string strTemp = cfa.AppSettings.Settings["Interval"].Value;
                    Int32 iTemp = -1;
                    // TryParse sets the out value to 0 when parsing fails, so the -1 start value
                    // is overwritten. A non-number then fails the positive test, and the default
                    // stays.
                    if (Int32.TryParse(strTemp, out iTemp))
                        iTemp = Convert.ToInt32(strTemp);
                    if (iTemp > 0) _iInterval = iTemp;
                }
                if (cfa.AppSettings.Settings["MinInterval"] != null)
                {
                    string strTemp = cfa.AppSettings.Settings["MinInterval"].Value;
                    Int32 iTemp = -1;
                    if (Int32.TryParse(strTemp, out iTemp))
                        iTemp = Convert.ToInt32(strTemp);
                    if (iTemp > 0) _iMinInterval = iTemp;
                }
                if (cfa.AppSettings.Settings["System Timeout"] != null)
                {
                    string strTemp = cfa.AppSettings.Settings["System Timeout"].Value;
                    Int32 iTemp = -1;
                    if (Int32.TryParse(strTemp, out iTemp))
                        iTemp = Convert.ToInt32(strTemp);
                    // Timeouts below one second are ignored. For example, "500" leaves 5000, while
                    // "8000" is accepted.
                    if (iTemp >= 1000) _iTimeout = iTemp;
                }
                if (cfa.AppSettings.Settings["No"] != null)
                {
                    // These three values are copied as they are, even when empty.
                    _StrNo = cfa.AppSettings.Settings["No"].Value;
                }
                if (cfa.AppSettings.Settings["SN"] != null)
                {
                    _StrSN = cfa.AppSettings.Settings["SN"].Value;
                }
                if (cfa.AppSettings.Settings["Version"] != null)
                {
                    _StrVersion = cfa.AppSettings.Settings["Version"].Value;
                }
            }

        }

        /// <summary>
        /// Each of these keeps its placeholder text until InitConfig finds the matching key.
        /// </summary>
        public static string _StrNo = "无", _StrSN = "无", _StrVersion = "无";

        /// <summary>
        ///   byte[]转换成16进制的字符串
        /// eg:
        ///   byte[] bytes = {16, 170};
        ///   output:10AA
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string byteToHexStr(byte[] bytes)
        {
            // A null array gives an empty string, the same result as an empty array.
            string returnStr = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    // Each byte always becomes two uppercase hex digits, so the output is exactly
                    // twice the array length.
                    returnStr += bytes[i].ToString("X2");
                }
            }
            return returnStr;
        }
    }
}
