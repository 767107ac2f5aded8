/*
 * Lets the user type a start time for a channel. OK parses the text, writes the time to the
 * ChanelData set as DataContext and turns on the automatic start. It then raises DateTimeOK with
 * the trimmed text.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SmartFlow
{
    /// <summary>
    /// TDateTimeView.xaml 的交互逻辑：选择调度时间
    /// </summary>
    public partial class TDateTimeView : UserControl
    {
        /// <summary>
        /// 确定时间后回调，传出所选时间文本
        /// </summary>
        public event Action<string> DateTimeOK;

        public TDateTimeView(string strDateTime)
        {
            InitializeComponent();
            txt_DateTime.Text = strDateTime;
        }

        private void Click_OK(object sender, RoutedEventArgs e)
        {
            DateTime dtSchel;
            // Text that does not parse in the current culture leaves the channel unchanged.
            if (!DateTime.TryParse(txt_DateTime.Text.Trim(), out dtSchel))
            {
                MessageBox.Show("Start time must be a date and time, such as 2024-01-01 08:00:00!");
                return;
            }

            // 设定调度时间并开启定时启动
            ChanelData _model = (ChanelData)this.DataContext;
            _model.SchelTime = dtSchel;
            _model._B_IsAutoSchel = true;
            if (DateTimeOK != null) DateTimeOK(txt_DateTime.Text.Trim());
        }
    }
}
