/*
 * View-model classes for the flow program, most deriving from MVVM Light's ViewModelBase so
 * setters raise property-change notifications for WPF bindings. A shared string holds the selected
 * channel codes, a plain string record describes one exported row, and a log entry derives its
 * length in minutes from two timestamps. The largest class models one device channel: its
 * settings, readings, accumulated totals, schedule list and flow history. Its properties are
 * coupled: assigning the current flow appends a sample to the flow history, switching off auto
 * scheduling resets the status, and the two set-success flags announce the matching set values.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace SmartFlow
{
    /// <summary>
    /// Holds the selected channel codes as one comma-separated string and notifies bindings on each
    /// change.
    /// </summary>
    public class SystemData : ViewModelBase
    {
        public SystemData()
        {
            // Assigning through the property raises a change notification during construction,
            // although the value stays "".
            _Str_CurrentChannel = "";
        }

        private string str_CurrentChannel = "";
        /// <summary>
        /// 当前通道码：以逗号分隔
        /// </summary>
        public string _Str_CurrentChannel
        {
            get
            {
                return str_CurrentChannel;
            }
            set
            {
                str_CurrentChannel = value;
                RaisePropertyChanged("_Str_CurrentChannel");
            }
        }
    }

    /// <summary>
    /// Plain record with every value already formatted as a string; it raises no notifications, so
    /// later edits do not refresh bound views.
    /// </summary>
    public class ExportData
    {
        /// <summary>
        /// Arguments map in order to the seven properties, with dt becoming dtRecordTime.
        /// </summary>
        public ExportData(string strBatch, string byt, string dFlow, string dAllFlow, string dTemperature, string strFlowType, string dt)
        {
            BatchName = strBatch;
            ByteChannel = byt;
            DFlow = dFlow;
            DAllFlow = dAllFlow;
            DTemperature = dTemperature;
            StrFlowType = strFlowType;
            dtRecordTime = dt;
        }

        /// <summary>
        /// 批量名称
        /// </summary>
        public string BatchName { get; set; }

        /// <summary>
        /// 通道码
        /// </summary>
        public string ByteChannel { get; set; }

        /// <summary>
        /// 当前流量
        /// </summary>
        public string DFlow { get; set; }

        /// <summary>
        /// 总累计流量
        /// </summary>
        public string DAllFlow { get; set; }

        /// <summary>
        /// 温度
        /// </summary>
        public string DTemperature { get; set; }

        /// <summary>
        /// 流量类型
        /// </summary>
        public string StrFlowType { get; set; }

        /// <summary>
        /// 记录时间
        /// </summary>
        public string dtRecordTime { get; set; }
    }

    /// <summary>
    /// Describes one log by name and by its first and last times.
    /// </summary>
    public class LogData : ViewModelBase
    {
        //  log名称
        private string logName = "";
        //  log开始时间
        private DateTime logMinTime;
        //  log结束时间
        private DateTime logMaxTime;

        public LogData()
        {
        }

        public string LogName
        {
            get
            {
                return logName;
            }
            set
            {
                logName = value;
                RaisePropertyChanged("LogName");
            }
        }

        /// <summary>
        /// Whole minutes between the two times, truncated: 09:00:00 to 10:29:50 gives 89; with both
        /// times unset it is 0, and it is negative when LogMaxTime is earlier.
        /// </summary>
        public int TimeLength
        {
            get
            {
                return (int)(logMaxTime - logMinTime).TotalMinutes;
            }
        }
        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime LogMinTime
        {
            get
            {
                return logMinTime;
            }
            set
            {
                logMinTime = value;
                RaisePropertyChanged("LogMinTime");
            }
        }
        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime LogMaxTime
        {
            get
            {
                return logMaxTime;
            }
            set
            {
                logMaxTime = value;
                RaisePropertyChanged("LogMaxTime");
                // TimeLength is derived from LogMaxTime, so it is re-announced here; setting
                // LogMinTime does not announce it.
                RaisePropertyChanged("TimeLength");
            }
        }
    }

    /// <summary>
    /// Data for one device channel, bound to views and also read by the chart page, which plots
    /// List_Flow using LineBrush.
    /// </summary>
    public class ChanelData : ViewModelBase
    {
        public ChanelData()
        {
            // Both collections must exist before ICurrentFlow is assigned below, because its
            // setter adds to List_Flow.
            list_Flow = new ObservableCollection<FlowData>();
            list_AutoControl = new ObservableCollection<AutoControl>();
            _bWork = true;
            _bIsInSchel = false;
            // Goes through the setter, so a new channel already holds one sample: _Str_Unit is
            // still "" here, giving FlowData(0, false).
            ICurrentFlow = 0;
            IFlowAll = 0;
            DTemperature = 0;
            _B_FlowSetSuccess = false;
            _B_FamenSetSuccess = false;
            // Overrides the -1 field defaults, so a constructed channel starts with both set
            // values at 0.
            _D_FlowSet = 0;
            _D_FamenSet = 0;
        }

        /// <summary>
        /// A channel starts with the stopped status.
        /// </summary>
        private SchelStatus enumStatus = SchelStatus.已停止;
        /// <summary>
        /// 通道状态
        /// </summary>
        public SchelStatus _EnumStatus
        {
            get
            {
                return enumStatus;
            }
            set
            {
                enumStatus = value;
                RaisePropertyChanged("_EnumStatus");
            }
        }

        private bool _b_IsAutoSchel = false;
        /// <summary>
        /// 是否自动调度
        /// </summary>
        public bool _B_IsAutoSchel
        {
            get
            {
                return _b_IsAutoSchel;
            }
            set
            {
                _b_IsAutoSchel = value;
                RaisePropertyChanged("_B_IsAutoSchel");
                // Switching auto scheduling off also forces the status to stopped; switching it on
                // leaves the status unchanged.
                if (!_b_IsAutoSchel)
                {
                    _EnumStatus = SchelStatus.已停止;
                }
            }
        }

        /// <summary>
        /// Starts one day before construction, so the first comparison against the current time
        /// finds it already in the past.
        /// </summary>
        private DateTime dt_SchelTime = DateTime.Now.AddDays(-1);
        /// <summary>
        /// 调度下发时间
        /// </summary>
        public DateTime SchelTime
        {
            get
            {
                return dt_SchelTime;
            }
            set
            {
                dt_SchelTime = value;
                RaisePropertyChanged("SchelTime");
            }
        }

        /// <summary>
        /// Starts at the moment the channel object is created.
        /// </summary>
        private DateTime dt_LastTime = DateTime.Now;
        /// <summary>
        /// 上一次循环时间
        /// </summary>
        public DateTime LastTime
        {
            get
            {
                return dt_LastTime;
            }
            set
            {
                dt_LastTime = value;
                RaisePropertyChanged("LastTime");
            }
        }

        /// <summary>
        /// The setter raises no notification; assign this first, then set _B_FlowSetSuccess to true
        /// so bindings pick up the new value.
        /// </summary>
        private decimal _d_FlowSet = -1;
        /// <summary>
        /// 下发流量值
        /// </summary>
        public decimal _D_FlowSet
        {
            get
            {
                return _d_FlowSet;
            }
            set
            {
                _d_FlowSet = value;
            }
        }

        private bool b_FlowSetSuccess = false;
        /// <summary>
        /// 是否设置流量成功
        /// </summary>
        public bool _B_FlowSetSuccess
        {
            get
            {
                return b_FlowSetSuccess;
            }
            set
            {
                b_FlowSetSuccess = value;
                // Only a true value notifies, and it also announces _D_FlowSet; setting false
                // changes the flag without telling bindings.
                if (b_FlowSetSuccess)
                {
                    RaisePropertyChanged("_B_FlowSetSuccess");
                    RaisePropertyChanged("_D_FlowSet");
                }
            }
        }

        /// <summary>
        /// The 0-5000 range is not checked here; like _D_FlowSet, bindings only learn of a change
        /// through _B_FamenSetSuccess.
        /// </summary>
        private decimal _d_FamenSet = -1;
        /// <summary>
        /// 下发阀门开度：0-5000
        /// </summary>
        public decimal _D_FamenSet
        {
            get
            {
                return _d_FamenSet;
            }
            set
            {
                _d_FamenSet = value;
            }
        }

        private bool b_FamenSetSuccess = false;
        /// <summary>
        /// 是否设置阀门开度成功
        /// </summary>
        public bool _B_FamenSetSuccess
        {
            get
            {
                return b_FamenSetSuccess;
            }
            set
            {
                b_FamenSetSuccess = value;
                // Same rule as the flow flag: true notifies this flag and _D_FamenSet, false
                // updates silently.
                if (b_FamenSetSuccess)
                {
                    RaisePropertyChanged("_B_FamenSetSuccess");
                    RaisePropertyChanged("_D_FamenSet");
                }
            }
        }

        private string str_SN = "";
        /// <summary>
        /// 流量序列号
        /// </summary>
        public string _Str_SN
        {
            get
            {
                return str_SN;
            }
            set
            {
                str_SN = value;
                RaisePropertyChanged("_Str_SN");
            }
        }

        private string str_FlowType = "";
        /// <summary>
        /// 流量类型
        /// </summary>
        public string _Str_FlowType
        {
            get
            {
                return str_FlowType;
            }
            set
            {
                str_FlowType = value;
                RaisePropertyChanged("_Str_FlowType");
            }
        }

        private string str_Unit = "";
        /// <summary>
        /// 单位
        /// </summary>
        public string _Str_Unit
        {
            get
            {
                return str_Unit;
            }
            set
            {
                str_Unit = value;
                RaisePropertyChanged("_Str_Unit");
            }
        }

        private string str_AllUnit = "";
        /// <summary>
        /// 累积单位
        /// </summary>
        public string _Str_AllUnit
        {
            get
            {
                return str_AllUnit;
            }
            set
            {
                str_AllUnit = value;
                RaisePropertyChanged("_Str_AllUnit");
            }
        }

        /// <summary>
        /// -1 stays until a value is assigned; no range is checked.
        /// </summary>
        private int i_LittleBit = -1;
        /// <summary>
        /// 小数位数
        /// </summary>
        public int _I_LittleBit
        {
            get
            {
                return i_LittleBit;
            }
            set
            {
                i_LittleBit = value;
                RaisePropertyChanged("_I_LittleBit");
            }
        }

        /// <summary>
        /// -1 stays until a value is assigned.
        /// </summary>
        private double d_AllRange = -1;
        /// <summary>
        /// 量程
        /// </summary>
        public double _D_AllRange
        {
            get
            {
                return d_AllRange;
            }
            set
            {
                d_AllRange = value;
                RaisePropertyChanged("_D_AllRange");
            }
        }

        /// <summary>
        /// Defaults to Define.Str_EquipmentType93 until a value is assigned.
        /// </summary>
        private string str_EquipmentType = Define.Str_EquipmentType93;
        /// <summary>
        /// 设备型号（专用版过校零专用）
        /// </summary>
        public string _Str_EquipmentType
        {
            get
            {
                return str_EquipmentType;
            }
            set
            {
                str_EquipmentType = value;
                RaisePropertyChanged("_Str_EquipmentType");
            }
        }

        private string str_Version = "";
        /// <summary>
        /// 型号标准版/专用版
        /// </summary>
        public string _Str_Version
        {
            get
            {
                return str_Version;
            }
            set
            {
                str_Version = value;
                RaisePropertyChanged("_Str_Version");
            }
        }

        /// <summary>
        /// 是否判断调度
        /// </summary>
        private bool bIsInSchel = false;
        /// <summary>
        /// Defaults to false and is reset to false by the constructor.
        /// </summary>
        public bool _bIsInSchel
        {
            get
            {
                return bIsInSchel;
            }
            set
            {
                bIsInSchel = value;
                RaisePropertyChanged("_bIsInSchel");
            }
        }

        /// <summary>
        /// Null until the constructor creates the collection.
        /// </summary>
        private ObservableCollection<AutoControl> list_AutoControl = null;
        /// <summary>
        /// 调度列表数据
        /// </summary>
        public ObservableCollection<AutoControl> List_AutoControl
        {
            get
            {
                return list_AutoControl;
            }
            set
            {
                list_AutoControl = value;
                RaisePropertyChanged("List_AutoControl");
            }
        }
        /// <summary>
        /// 退出通道采集数据
        /// </summary>
        public void ExitChanelData()
        {
            // Both lists are emptied in place, not replaced, so views bound to these instances see
            // them cleared; a list replaced by null through its setter makes this throw.
            list_Flow.Clear();
            list_AutoControl.Clear();
        }

        /// <summary>
        /// The 10 s to 30 min range is not checked by the setter.
        /// </summary>
        private int iInterval = 0;
        /// <summary>
        /// 记录间隔（10s-30min）
        /// </summary>
        public int IInterval
        {
            get
            {
                return iInterval;
            }
            set
            {
                iInterval = value;
                RaisePropertyChanged("IInterval");
            }
        }

        /// <summary>
        /// 是否开始工作
        /// </summary>
        public bool _bWork { get; set; }

        /// <summary>
        /// Stored as given; the 1-20 range is not checked and the default is 0.
        /// </summary>
        private byte _byteChannel = 0;
        /// <summary>
        /// 设备通道码（1-20）
        /// </summary>
        public byte ByteChannel
        {
            get
            {
                return _byteChannel;
            }
            set
            {
                _byteChannel = value;
                RaisePropertyChanged("ByteChannel");
            }
        }

        /// <summary>
        /// Grows by one FlowData on each ICurrentFlow assignment until ExitChanelData clears it.
        /// </summary>
        private ObservableCollection<FlowData> list_Flow = null;
        /// <summary>
        /// 当前通道流量数组
        /// </summary>
        public ObservableCollection<FlowData> List_Flow
        {
            get
            {
                return list_Flow;
            }
            set
            {
                list_Flow = value;
                RaisePropertyChanged("List_Flow");
            }
        }

        private bool bIsInit = false;
        /// <summary>
        /// 标志工人初始化是否完成
        /// </summary>
        public bool _B_IsInit
        {
            get
            {
                return bIsInit;
            }
            set
            {
                bIsInit = value;
                RaisePropertyChanged("_B_IsInit");
            }
        }

        private bool bIsReadBasic = false;
        public bool _B_IsReadBasic
        {
            get
            {
                return bIsReadBasic;
            }
            set
            {
                bIsReadBasic = value;
                RaisePropertyChanged("_B_IsReadBasic");
            }
        }

        /// <summary>
        /// Nullable, so null is accepted as well as true and false.
        /// </summary>
        private bool? bIsInGraphics = false;
        /// <summary>
        /// 是否加入到流量比较中（该值受到具体批量的影响！）
        /// </summary>
        public bool? _B_IsInGraphics
        {
            get
            {
                return bIsInGraphics;
            }
            set
            {
                bIsInGraphics = value;
                RaisePropertyChanged("_B_IsInGraphics");
            }
        }

        /// <summary>
        /// Fully transparent (alpha 0), so a channel plotted before a colour is assigned draws
        /// nothing; replacements must stay SolidColorBrush for the chart's cast.
        /// </summary>
        private Brush lineBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
        public Brush LineBrush
        {
            get
            {
                return lineBrush;
            }
            set
            {
                lineBrush = value;
                RaisePropertyChanged("LineBrush");
            }
        }

        private decimal iCurrentFlow = 0;
        /// <summary>
        /// 通道当前流量
        /// 设置当前脉动流量时，刷新获取横坐标用
        /// </summary>
        public decimal ICurrentFlow
        {
            get
            {
                return iCurrentFlow;
            }
            // Each assignment adds a sample, even when the value repeats.
            set
            {
                iCurrentFlow = value;
                FlowData f = null;
                // The unit test ignores spaces and case: " sccm " becomes "SCCM" and gives
                // FlowData(value, true); any other unit gives false. A null _Str_Unit would throw
                // here.
                if (_Str_Unit.Trim().ToUpper() == "SCCM")
                    f = new FlowData(value, true);
                else f = new FlowData(value, false);
                List_Flow.Add(f);

                RaisePropertyChanged("ICurrentFlow");
                // Also announces List_Flow so bindings on the whole collection re-read it.
                RaisePropertyChanged("List_Flow");
            }
        }

        /// <summary>
        /// The -1 default is replaced by 0 in the constructor.
        /// </summary>
        private double iFlowAll = -1;
        /// <summary>
        /// 通道累计总流量（小数点位： 最多3位）
        /// 注意：只有调度才会累计！
        /// </summary>
        public double IFlowAll
        {
            get
            {
                return iFlowAll;
            }
            set
            {
                iFlowAll = value;
                RaisePropertyChanged("IFlowAll");
            }
        }

        /// <summary>
        /// 通道累计总流量(天)
        /// </summary>
        public int iFlowAll_Day = -1;
        /// <summary>
        /// The backing field is public; writing iFlowAll_Day directly skips the notification.
        /// </summary>
        public int IFlowAll_Day
        {
            get
            {
                return iFlowAll_Day;
            }
            set
            {
                iFlowAll_Day = value;
                RaisePropertyChanged("IFlowAll_Day");
            }
        }

        /// <summary>
        /// 通道累计总流量（小时）
        /// </summary>
        public int iFlowAll_HH = -1;
        /// <summary>
        /// The backing field is public, so a direct write skips the notification; -1 remains until
        /// a value is set.
        /// </summary>
        public int IFlowAll_HH
        {
            get
            {
                return iFlowAll_HH;
            }
            set
            {
                iFlowAll_HH = value;
                RaisePropertyChanged("IFlowAll_HH");
            }
        }

        /// <summary>
        /// 通道累计总流量（分）
        /// </summary>
        public int iFlowAll_MM = -1;
        /// <summary>
        /// The backing field is public; a direct write bypasses this notification.
        /// </summary>
        public int IFlowAll_MM
        {
            get
            {
                return iFlowAll_MM;
            }
            set
            {
                iFlowAll_MM = value;
                RaisePropertyChanged("IFlowAll_MM");
            }
        }

        /// <summary>
        /// 通道累计总流量（秒）
        /// </summary>
        public int iFlowAll_SS = -1;
        /// <summary>
        /// Same as the other parts: writing the public field directly raises no notification.
        /// </summary>
        public int IFlowAll_SS
        {
            get
            {
                return iFlowAll_SS;
            }
            set
            {
                iFlowAll_SS = value;
                RaisePropertyChanged("IFlowAll_SS");
            }
        }

        /// <summary>
        /// 通道温度
        /// </summary>
        public decimal dTemperature = 0;
        /// <summary>
        /// The public field can be written without notifying; the constructor sets 0 through this
        /// property.
        /// </summary>
        public decimal DTemperature
        {
            get
            {
                return dTemperature;
            }
            set
            {
                dTemperature = value;
                RaisePropertyChanged("DTemperature");
            }
        }
    }
}
