/*
 * Draws one line series for each entry of CommonData._ListGraphicsData on a DevExpress 2D XY
 * diagram and shows their channel codes as a comma-separated list. On load, the page builds the
 * chart and binds the list control to that same shared collection. After the channel-setting
 * dialog begins closing, the chart is rebuilt from whatever the collection then holds.
 */
using DevExpress.Xpf.Charts;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace SmartFlow
{
    public partial class Page_InOneGraphics : Page
    {
        public Page_InOneGraphics()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            RefreshGraphics();

            list_Graphics.ItemsSource = CommonData._ListGraphicsData;
        }

        public void RefreshGraphics()
        {
            // Old series are removed first so each rebuild reflects only the current collection
            // instead of adding duplicates.
            xyDiagram2D.Series.Clear();
            string strChanelList = "";
            foreach (ChanelData item in CommonData._ListGraphicsData)
            {
                // Each code is followed by a comma, so channels 3 and 7 give "3,7,".
                strChanelList += item.ByteChannel + ",";
                LineSeries2D series = new LineSeries2D();
                series.DataSource = item.List_Flow;
                series.ArgumentDataMember = "_Str_ShortDate";
                series.ValueDataMember = "ISCCMFlow"; // 流量
                // A qualitative axis treats the time strings as categories, placed in list order.
                series.ArgumentScaleType = ScaleType.Qualitative;
                // The cast requires each channel's LineBrush to be a SolidColorBrush, otherwise an
                // InvalidCastException is thrown.
                series.Brush = (SolidColorBrush)item.LineBrush;
                LineStyle lineStyle = new LineStyle();
                lineStyle.Thickness = 1;
                series.LineStyle = lineStyle;
                xyDiagram2D.Series.Add(series);
            }

            // Drops the trailing comma, so "3,7," becomes "3,7"; with no channels the string stays
            // empty and Remove is skipped.
            if (!string.IsNullOrEmpty(strChanelList.Trim()))
                strChanelList = strChanelList.Remove(strChanelList.Length-1);
            txt_GraphicsChannelList.Text = strChanelList;
        }

        private void XYDiagram2D_Scroll(object sender, XYDiagram2DScrollEventArgs e)
        {
        }

        private void AxisX2D_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {
        }

        private void Click_SetGraphicsChannel(object sender, System.Windows.RoutedEventArgs e)
        {
            Window_SetGraphicsChannel win_SetGraphicsChannel = new Window_SetGraphicsChannel();
            win_SetGraphicsChannel.Closing += Win_SetGraphicsChannelClosing;
            win_SetGraphicsChannel.ShowDialog();
        }

        /// <summary>
        /// Runs as the dialog starts closing, so the chart shows the channel choice just made; the
        /// handler then detaches itself from that window.
        /// </summary>
        private void Win_SetGraphicsChannelClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            RefreshGraphics();
            Window_SetGraphicsChannel win_SetGraphicsChannel = (Window_SetGraphicsChannel)sender;
            win_SetGraphicsChannel.Closing -= Win_SetGraphicsChannelClosing;
        }
    }
}
