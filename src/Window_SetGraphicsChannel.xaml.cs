/*
 * Lets the user pick which channels from the shared channel list appear in the graphics view.
 * Saving rebuilds the shared graphics list from the flagged channels, gives each a colour, and
 * closes. Cancel and close leave that list as it was.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
namespace SmartFlow
{
    /// <summary>
    /// Window_SetGraphicsChannel.xaml 的交互逻辑
    /// </summary>
    public partial class Window_SetGraphicsChannel : Window
    {
        public Window_SetGraphicsChannel()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.list_Schel.ItemsSource = CommonData._ListData;
            // Above three channels the list is capped at 220; otherwise it is 55 per row, so two
            // channels give 110 and none give 0.
            if (CommonData._ListData.Count > 3)
                this.list_Schel.Height = 220;
            else
                this.list_Schel.Height = CommonData._ListData.Count * 55;
        }
        //设置拖拉功能的方法函数
        private void Title_MouseMove(object sender, MouseEventArgs e)
        {
            //判断鼠标左键是否按下
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                //窗口拖动
                this.DragMove();
            }
        }

        private void Click_Save(object sender, RoutedEventArgs e)
        {
            this.EventSave();
        }

        public void EventSave()
        {
            // The list is rebuilt from scratch, so channels from an earlier save are not added
            // twice.
            CommonData._ListGraphicsData.Clear();
            foreach (ChanelData item in CommonData._ListData)
            {
                if (item._B_IsInGraphics.Value)
                {
                    CommonData._ListGraphicsData.Add(item);
                    // Right after Add, the index is the selected channel's position. Modulo 10
                    // cycles the palette, so the twelfth selected channel (index 11) gets colour
                    // 1.
                    item.LineBrush = CommonData._List_Color[CommonData._ListGraphicsData.IndexOf(item) % 10];
                }
            }
            this.Close();
        }

        private void KeyDown_Window(object sender, KeyEventArgs e)
        {
            // Pressing Enter saves just as the Save button does.
            if (e.Key == Key.Return)
                this.EventSave();
        }

        private void Click_Cancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
