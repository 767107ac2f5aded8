/*
 * Drives one channel's timed auto-control panel, with the ChanelData in DataContext shared by
 * every handler. On first load the channel's plan is read from Profile.config into
 * List_AutoControl, the list is bound, and a one-second timer starts; Click_Save writes the list
 * back under the same key. Each timer tick moves _EnumStatus between 准备中, 执行中 and 已停止 by comparing
 * SchelTime with the clock, while the start and end buttons set the flags the tick reads. The add
 * and remove buttons edit the list and rebind it, so the list height and row numbers follow the
 * list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Configuration;

namespace SmartFlow
{
    /// <summary>
    /// Page_ChildrenAutoControl.xaml 的交互逻辑
    /// </summary>
    public partial class Page_ChildrenAutoControl : System.Windows.Controls.Page
    {
        /// <summary>
        /// Set at the end of Page_Loaded so the plan is read and the timer started only once; the
        /// list is not cleared before loading, so a second pass would add the same entries again.
        /// </summary>
        private bool _bIsLoaded = false;
        /// <summary>
        /// Ticks on the UI thread every second once Page_Loaded enables it; each tick re-evaluates
        /// the channel's schedule status.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _Timer;
        public Page_ChildrenAutoControl()
        {
            InitializeComponent();
            _Timer = new System.Windows.Threading.DispatcherTimer();          //在页面加载的时候先让Timer与一个方法相关联
            _Timer.Tick += _Timer_Tick;
            _Timer.Interval = TimeSpan.FromMilliseconds(1000);             //设置时间周期
        }

        // 定时器到时间后触发的事件
        private void _Timer_Tick(object sender, EventArgs e)
        {
            //处理显示刷新
            Dispatcher.Invoke(() =>
            {
                // The tick works on the DataContext model and locks it, so these status changes do
                // not interleave with any other holder of the same lock; StartEvent, called
                // inside, runs on the same thread and re-enters the lock.
                ChanelData _model = (ChanelData)DataContext;
                lock (_model)
                {
                    if (_model._bIsInSchel)//如果当前通道正在执行任务，那么就置顶显示为执行中状态即"执行中..."
                    {
                        _model._EnumStatus = SchelStatus.执行中;
                        return;
                    }
                    if (!_model._B_IsAutoSchel)//判断当前自动定时管控是否已经开启了，如果没有开启，则显示为已停止
                    {
                        _model._EnumStatus = SchelStatus.已停止;
                        return;
                    }

                    // A start was requested while auto-control was on (see PreviewStartEvent); it
                    // fires only if SchelTime lies within two seconds either side of now. Example:
                    // a SchelTime of 10:00:00 fires for a tick after 09:59:58 and before 10:00:02.
                    if (_model._EnumStatus == SchelStatus.准备中)
                    {
                        if (DateTime.Compare(_model.SchelTime, DateTime.Now.AddSeconds(-2)) > 0 &&
                            DateTime.Compare(_model.SchelTime, DateTime.Now.AddSeconds(2)) < 0)
                        {
                            StartEvent();
                            return;
                        }
                    }

                    // A SchelTime still two or more seconds ahead leaves the status untouched, so
                    // the page keeps waiting for later ticks.
                    if (DateTime.Compare(_model.SchelTime, DateTime.Now.AddSeconds(2)) < 0)//如果当前的自动管控时间已早于当前时间两秒之后，那么就代表本次管控已经过期
                    {
                        _model._B_IsAutoSchel = false;
                        _model._EnumStatus = SchelStatus.已停止;
                        return;
                    }
                }
            });
        }

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Loaded can fire again when the page is shown again; this flag stops a second read of
            // the plan.
            if (_bIsLoaded) return;
            string AutoControlPlan = "";

            ChanelData _model = (ChanelData)DataContext;
            // The path is built from the process's current working directory. A missing file only
            // shows a message; the page still binds an empty list and starts the timer.
            string exeFile = Directory.GetCurrentDirectory() + "\\Profile.config";
            if (!File.Exists(exeFile))
            {
                System.Windows.MessageBox.Show("Profile " + exeFile + " does not exist! Please check the system for damage!");
            }
            else
            {
                ExeConfigurationFileMap configFile = new ExeConfigurationFileMap();
                configFile.ExeConfigFilename = exeFile;
                Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configFile, ConfigurationUserLevel.None);
                // Each channel has its own key, the fixed text followed by ByteChannel; an absent
                // key leaves the list as it is.
                if (config.AppSettings.Settings["Mission Plan for address " + _model.ByteChannel.ToString()] != null)
                {
                    AutoControlPlan = config.AppSettings.Settings["Mission Plan for address " + _model.ByteChannel.ToString()].Value.ToString();
                    // The value holds pairs separated by ';', each written as flow,time; for
                    // example "1.5,30;2,60" yields two entries.
                    string[] strAutoControl = AutoControlPlan.Split(';');
                    foreach (string strParam in strAutoControl)
                    {
                        string[] strTemp = strParam.Split(',');
                        // Pairs without exactly two parts, with a non-numeric part or with a
                        // negative value are skipped instead of failing the whole load.
                        if (strTemp.Length != 2)
                        {
                            continue;
                        }

                        bool _bIsOk = false;
                        double _dbFlow = -1;
                        if (double.TryParse(strTemp[0], out _dbFlow))
                        {
                            _dbFlow = Convert.ToDouble(strTemp[0]);
                            if (_dbFlow >= 0)
                            {
                                _bIsOk = true;
                            }
                        }
                        if (!_bIsOk)
                        {
                            continue;
                        }

                        _bIsOk = false;
                        double _dbTime = -1;
                        if (double.TryParse(strTemp[1], out _dbTime))
                        {
                            _dbTime = Convert.ToDouble(strTemp[1]);
                            if (_dbTime >= 0)
                            {
                                _bIsOk = true;
                            }
                        }
                        if (!_bIsOk)
                        {
                            continue;
                        }


                        // The first value goes to the constructor's first argument, matching the
                        // DFS,ITime order that Click_Save writes.
                        AutoControl model = new AutoControl(_dbFlow, _dbTime);
                        _model.List_AutoControl.Add(model);
                    }
                }
            }
            _bIsLoaded = true;
            this.RefreshList();
            _Timer.IsEnabled = true;
            _Timer.Start();
        }

        /// <summary>
        /// Walks up the visual tree from v's parent and returns the first element of type T, or
        /// null once the root is passed without a match; v itself is never tested.
        /// </summary>
        private T GetAncestor<T>(System.Windows.Media.Visual v) where T : System.Windows.DependencyObject
        {
            var parent = System.Windows.Media.VisualTreeHelper.GetParent(v);
            while (parent != null)
            {
                if (parent is T)
                    return (T)parent;
                parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
            }
            return null;
        }

        /// <summary>
        /// Numbers each row from 1 using the item's position in the ListBox; an item not found
        /// gives -1 + 1 and shows 0. The number is computed only when the TextBlock loads.
        /// </summary>
        private void TextBlock_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var txt = sender as System.Windows.Controls.TextBlock;
            var listBox = GetAncestor<System.Windows.Controls.ListBox>(txt);
            if (listBox == null) return;
            txt.Text = (listBox.Items.IndexOf(txt.DataContext) + 1).ToString();
        }

        public void RefreshList()
        {
            ChanelData _model = (ChanelData)this.DataContext;
            // Rows are 43 units tall and the box is sized for at most four: 3 entries give 129,
            // while 6 entries give 172.
            if (_model.List_AutoControl.Count > 4)
            {
                this.list_Schel.Height = 43 * 4;
            }
            else
                this.list_Schel.Height = _model.List_AutoControl.Count * 43;
            this.list_Schel.ItemsSource = _model.List_AutoControl;
        }

        private void Click_AddAutoControl(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clearing ItemsSource before RefreshList assigns the same list again makes the
            // ListBox rebuild its rows, so TextBlock_Loaded renumbers them.
            list_Schel.ItemsSource = null;
            AutoControl model = new AutoControl(0, 0);
            ChanelData _model = (ChanelData)this.DataContext;
            _model.List_AutoControl.Add(model);
            this.RefreshList();
        }
        private void Click_RemoveItem(object sender, System.Windows.RoutedEventArgs e)
        {
            // Same rebind as adding; the entry removed is the one bound to the clicked button,
            // taken from that button's DataContext.
            list_Schel.ItemsSource = null;
            System.Windows.Controls.Button btn = (System.Windows.Controls.Button)sender;
            AutoControl model = (AutoControl)btn.DataContext;
            ChanelData _model = (ChanelData)this.DataContext;
            _model.List_AutoControl.Remove(model);
            this.RefreshList();
        }

        private void Click_Save(object sender, System.Windows.RoutedEventArgs e)
        {
            string newValue = "";
            bool bHaveValue = false;
            ChanelData _model = (ChanelData)this.DataContext;
            for (int iIndex = 0; iIndex < _model.List_AutoControl.Count; iIndex++)
            {
                AutoControl acModel = _model.List_AutoControl[iIndex];
                // Entries whose time is 0 are left out, including new rows from
                // Click_AddAutoControl that were never edited. Kept entries are appended as
                // DFS,ITime; and the trailing ';' is cut afterwards, so (1.5, 30) and (2, 60) give
                // "1.5,30;2,60".
                if (acModel.ITime == 0) continue;
                bHaveValue = true;
                newValue += acModel.DFS.ToString();
                newValue += "," + acModel.ITime.ToString();
                newValue += ";";
            }
            if (bHaveValue) newValue = newValue.Remove(newValue.Length - 1);
            string exeFile = Directory.GetCurrentDirectory() + "\\Profile.config";
            if (!File.Exists(exeFile))
            {
                System.Windows.MessageBox.Show("Profile " + exeFile + " does not exist! Please check the system for damage!");
            }
            else
            {
                ExeConfigurationFileMap configFile = new ExeConfigurationFileMap();
                configFile.ExeConfigFilename = exeFile;
                Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configFile, ConfigurationUserLevel.None);
                // With no entry kept, the channel's key is deleted instead of stored empty; only
                // modified settings are written, and the appSettings section is refreshed
                // afterwards.
                if (bHaveValue)
                {
                    if (config.AppSettings.Settings["Mission Plan for address " + _model.ByteChannel.ToString()] == null)
                        config.AppSettings.Settings.Add("Mission Plan for address " + _model.ByteChannel.ToString(), newValue);
                    else config.AppSettings.Settings["Mission Plan for address " + _model.ByteChannel.ToString()].Value = newValue;
                }
                else
                {
                    if (config.AppSettings.Settings["Mission Plan for address " + _model.ByteChannel.ToString()] != null)
                        config.AppSettings.Settings.Remove("Mission Plan for address " + _model.ByteChannel.ToString());
                }
                config.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("appSettings");
            }
        }

        private void Click_InTime(object sender, System.Windows.RoutedEventArgs e)
        {
            ChanelData _model = (ChanelData)this.DataContext;
            // Any open picker is closed first and then replaced by a new one preset to SchelTime
            // in yyyy-MM-dd HH:mm:ss form.
            if (popChioce.IsOpen)
            {
                this.popChioce.IsOpen = false;
            }
            TDateTimeView dateCtrl = new TDateTimeView(_model.SchelTime.ToString("yyyy-MM-dd HH:mm:ss"));
            // The callback only closes the popup; the string it receives is not used here, and the
            // picker gets the model as its DataContext.
            dateCtrl.DateTimeOK += dateTimeStr =>
            {
                this.popChioce.IsOpen = false;
            };
            dateCtrl.DataContext = _model;
            this.popChioce.Child = dateCtrl;
            this.popChioce.IsOpen = true;
        }

        private void Click_StartSchel(object sender, System.Windows.RoutedEventArgs e)
        {
            PreviewStartEvent();
        }

        /// <summary>
        /// With auto-control on, the start is deferred: the status becomes 准备中 and the timer tick
        /// calls StartEvent when SchelTime arrives. Otherwise the run starts at once.
        /// </summary>
        public void PreviewStartEvent()
        {
            ChanelData _model = (ChanelData)this.DataContext;
            if (_model._B_IsAutoSchel)
            {
                _model._EnumStatus = SchelStatus.准备中;
            }
            else
            {
                StartEvent();
            }
        }

        /// <summary>
        /// Marks the channel as running and turns auto-control off, so later ticks keep showing 执行中
        /// from the first check.
        /// </summary>
        public void StartEvent()
        {
            ChanelData _model = (ChanelData)this.DataContext;
            _model._bIsInSchel = true;
            _model._B_IsAutoSchel = false;
            _model._EnumStatus = SchelStatus.执行中;
        }

        /// <summary>
        /// Clears both flags, so the following ticks also report 已停止 until a new start.
        /// </summary>
        private void Click_EndSchel(object sender, System.Windows.RoutedEventArgs e)
        {
            ChanelData _model = (ChanelData)this.DataContext;
            _model._bIsInSchel = false;
            _model._B_IsAutoSchel = false;
            _model._EnumStatus = SchelStatus.已停止;
        }

        private void PreviewTextInput_Digital(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            System.Windows.Controls.TextBox textBox = (System.Windows.Controls.TextBox)sender;
            // Each typed chunk must be digits with at most one dot, or a dot followed by digits. A
            // lone "." matches the second form, so the next line rejects it when the box already
            // holds a dot.
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            e.Handled = !re.IsMatch(e.Text);
            if (e.Text == "." && textBox.Text.IndexOf(".") >= 0) e.Handled = true;
        }
    }
}
