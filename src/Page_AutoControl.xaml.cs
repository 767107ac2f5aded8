/*
 * Shows one tab per device channel, each holding a Frame that navigates to a
 * Page_ChildrenAutoControl whose DataContext is that channel's ChanelData. RefreshPage rebuilds
 * every tab from CommonData._ListData, AddModel appends one tab, and RemovePage drops the tab
 * whose page is bound to a given model. The tab control gets a light grey background while it has
 * tabs and turns transparent once it is emptied.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;

namespace SmartFlow
{
    /// <summary>
    /// Page_AutoControl.xaml 的交互逻辑
    /// </summary>
    public partial class Page_AutoControl : Page
    {
        public Page_AutoControl()
        {
            InitializeComponent();

            // The tab list is built once at construction. RefreshPage must run after
            // InitializeComponent because it uses MainTab and the TabItemStyle resource.
            RefreshPage();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
          
        }

        /// <summary>
        /// 根据删除数据重新刷新
        /// </summary>
        /// <param name="model"></param>
        public void RemovePage(ChanelData model)
        {
            // The loop breaks right after removing a tab, because continuing to enumerate Items
            // after changing it would throw InvalidOperationException.
            foreach (TabItem tabItem in MainTab.Items)
            {
                Frame frameItem = (Frame)tabItem.Content;
                Page_ChildrenAutoControl childPage = (Page_ChildrenAutoControl)frameItem.NavigationService.Content;
                ChanelData childModel = (ChanelData)childPage.DataContext;

                // Tabs are matched with ==, by going from each tab's Frame to the hosted page's
                // DataContext.
                if (childModel == model)
                {
                    MainTab.Items.Remove(tabItem);
                    break;
                }
            }

            if (MainTab.Items.Count <= 0)
                MainTab.Background = Brushes.Transparent;
        }

        /// <summary>
        /// 添加一个设备通道
        /// </summary>
        /// <param name="model"></param>
        public void AddModel(ChanelData model)
        {
            // Each tab is 120 by 38 and headed "Device" plus the channel byte, so channel 3 gives
            // "Device3".
            TabItem tabItem = new TabItem();
            tabItem.Style = (Style)this.FindResource("TabItemStyle");
            tabItem.Width = 120;
            tabItem.Height = 38;
            tabItem.Header = "Device" + model.ByteChannel;

            Frame frameItem = new Frame();
            frameItem.NavigationUIVisibility = NavigationUIVisibility.Hidden;
            frameItem.HorizontalAlignment = HorizontalAlignment.Left;
            frameItem.VerticalAlignment = VerticalAlignment.Top;
            frameItem.HorizontalContentAlignment = HorizontalAlignment.Left;
            frameItem.VerticalContentAlignment = VerticalAlignment.Top;
            Page_ChildrenAutoControl page_ChildrenAutoControl = new Page_ChildrenAutoControl();
            page_ChildrenAutoControl.DataContext = model;
            // The page sits in a Frame with its navigation UI hidden, so only the page shows,
            // without back or forward controls.
            frameItem.NavigationService.Navigate(page_ChildrenAutoControl);
            tabItem.Content = frameItem;

            MainTab.Items.Add(tabItem);
            // The newly added tab becomes the selected one.
            MainTab.SelectedIndex = MainTab.Items.IndexOf(tabItem);

            MainTab.Background = new SolidColorBrush(Color.FromArgb(255, 245, 245, 245));
        }

        /// <summary>
        /// 刷新當前的界面
        /// </summary>
        public void RefreshPage()
        {
            // Before the old tabs are discarded, each bound model has _bIsInSchel cleared, so a
            // rebuild leaves no channel marked as running a schedule.
            foreach (TabItem tabItem in MainTab.Items)
            {
                Frame frameItem = (Frame)tabItem.Content;
                Page_ChildrenAutoControl childPage = (Page_ChildrenAutoControl)frameItem.Content;
                ChanelData model = (ChanelData)childPage.DataContext;

                model._bIsInSchel = false;
            }

            MainTab.Background = Brushes.Transparent;
            MainTab.Items.Clear();

            // Tabs are recreated in list order, and each is selected as it is added, so the last
            // channel ends up selected.
            foreach (ChanelData item in CommonData._ListData)
            {
                TabItem tabItem = new TabItem();
                tabItem.Style = (Style)this.FindResource("TabItemStyle");
                tabItem.Width = 120;
                tabItem.Height = 38;
                tabItem.Header = "Device" + item.ByteChannel;

                Frame frameItem = new Frame();
                frameItem.NavigationUIVisibility = NavigationUIVisibility.Hidden;
                frameItem.HorizontalAlignment = HorizontalAlignment.Left;
                frameItem.VerticalAlignment = VerticalAlignment.Top;
                frameItem.HorizontalContentAlignment = HorizontalAlignment.Left;
                frameItem.VerticalContentAlignment = VerticalAlignment.Top;
                Page_ChildrenAutoControl page_ChildrenAutoControl = new Page_ChildrenAutoControl();
                page_ChildrenAutoControl.DataContext = item;
                frameItem.NavigationService.Navigate(page_ChildrenAutoControl);
                tabItem.Content = frameItem;

                MainTab.Items.Add(tabItem);
                MainTab.SelectedIndex = MainTab.Items.IndexOf(tabItem);

                MainTab.Background = new SolidColorBrush(Color.FromArgb(255, 245, 245, 245));
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
