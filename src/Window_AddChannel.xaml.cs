/*
 * Collects a sampling interval and a channel address from two text boxes, checks them, and on
 * success appends a new ChanelData to the shared CommonData._ListData before closing. Saving can
 * come from the button or from the Return key, and both go through EventSave. The outcome is left
 * in _bIsSave and _Model, which stay false and null when the window is closed any other way.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SmartFlow
{
    /// <summary>
    /// Interaction logic for Window_AddChannel.xaml
    /// </summary>
    public partial class Window_AddChannel : Window
    {
        public bool _bIsSave { get; set; }//是否保存
        public bool _bIsNew { get; set; }//是否新增
        /// <summary>
        /// Set only on a successful save, and it points at the same object that was added to
        /// CommonData._ListData.
        /// </summary>
        public ChanelData _Model { get; set; }//通道模型
        public Window_AddChannel()
        {
            InitializeComponent();
            _bIsSave = false;
            _bIsNew = false;
        }
        private void Click_Cancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Prefills the interval with the smallest value EventSave accepts, so an untouched
            // form passes that check.
            this.Txt_Count.Text = CommonData._iMinInterval.ToString();
            this.txt_Channel.Focus();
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

        private void Click_Save(object sender, RoutedEventArgs e)
        {
            EventSave();
        }

        /// <summary>
        /// Checks run in order and stop at the first failure with a message: the interval must be
        /// present, numeric and at least CommonData._iMinInterval, then the address must be
        /// present, numeric and within 1..250. For example, if the minimum were 10, an interval of
        /// 5 would be rejected before the address is looked at.
        /// </summary>
        public void EventSave()
        {
            int iInterval = -1;//采集间隔
            if (string.IsNullOrEmpty(Txt_Count.Text) == true)
            {
                MessageBox.Show(" Sampling interval cannot be empty! ");
                return;
            }
            if (int.TryParse(Txt_Count.Text.Trim(), out iInterval) == false)
            {
                MessageBox.Show("Sampling interval must be a positive integer greater than or equal to 10! ");
                return;
            }
            iInterval = Convert.ToInt32(Txt_Count.Text.Trim());
            if (iInterval < CommonData._iMinInterval)
            {
                MessageBox.Show("Sampling interval must be a positive integer greater than or equal to " + CommonData._iMinInterval.ToString() + "!");
                return;
            }
            int iChannel = -1;//通道
            if (string.IsNullOrEmpty(txt_Channel.Text) == true)
            {
                MessageBox.Show("Address cannot be empty! ");
                return;
            }
            if (int.TryParse(txt_Channel.Text.Trim(), out iChannel) == false)
            {
                MessageBox.Show("Address must be a positive integer greater than 0! ");
                return;
            }
            iChannel = Convert.ToInt32(txt_Channel.Text.Trim());
            if (iChannel <= 0 || iChannel > 250)
            {
                MessageBox.Show("Address must be a positive integer between 1 and 250! ");
                return;
            }
            ChanelData _ChannelData = new ChanelData();
            // The 1..250 check above keeps this cast from wrapping.
            _ChannelData.ByteChannel = (byte)iChannel;
            _ChannelData.IInterval = iInterval;
            CommonData._ListData.Add(_ChannelData);
            _Model = _ChannelData;//通道模型
            // The flag is set last, just before closing, so it is true only when the entry was
            // actually added.
            _bIsSave = true;
            this.Close();
        }

        private void KeyDown_OK(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) EventSave();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
