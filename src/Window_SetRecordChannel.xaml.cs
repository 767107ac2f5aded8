/*
 * Dialog for choosing channels to record. The list is bound to CommonData._ListData, and each
 * checkbox toggle adds or removes that channel byte's decimal string in _List_RecordChannel. Save
 * sets _bIsSave and closes only when at least one channel is ticked, and callers read both members
 * after the window closes.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SmartFlow
{
    /// <summary>
    /// Window_SetRecordChannel.xaml 的交互逻辑
    /// </summary>
    public partial class Window_SetRecordChannel : Window
    {
        public bool _bIsSave { get; set; }
        /// <summary>
        /// Holds each ticked channel once, as decimal text; for example, channel 5 is stored as
        /// "5".
        /// </summary>
        public ObservableCollection<string> _List_RecordChannel = new ObservableCollection<string>();

        public Window_SetRecordChannel()
        {
            InitializeComponent();
            _bIsSave = false;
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
            list_Schel.ItemsSource = CommonData._ListData;
            // Rows are sized at 55 each and capped at 220 for more than four rows; for example,
            // three rows give 165.
            if (CommonData._ListData.Count > 4)
                list_Schel.Height = 220;
            else
                list_Schel.Height = CommonData._ListData.Count * 55;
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
            // An empty selection keeps the window open with _bIsSave still false.
            if (_List_RecordChannel.Count <= 0)
            {
                MessageBox.Show("Please select a device you want to record ！");
                return;
            }
            _bIsSave = true;
            Close();
        }

        //勾选通道列表
        private void Click_SetRecordChannel(object sender, RoutedEventArgs e)
        {
            var cbox = (CheckBox)sender;
            var bIsChecked = cbox.IsChecked;
            // The checkbox's DataContext must be a boxed byte for this cast to work.
            var byteMac = (byte)cbox.DataContext;

            if ((bool)bIsChecked)
            {
                // The IndexOf checks prevent duplicate entries and removal of absent ones, so the
                // list always mirrors the checked boxes.
                if (_List_RecordChannel.IndexOf(byteMac.ToString()) < 0)
                    _List_RecordChannel.Add(byteMac.ToString());
            }
            else
            {
                if (_List_RecordChannel.IndexOf(byteMac.ToString()) >= 0)
                    _List_RecordChannel.Remove(byteMac.ToString());
            }
        }


        //回车
        private void KeyDown_Window(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter acts like Save, including the check for an empty selection.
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
