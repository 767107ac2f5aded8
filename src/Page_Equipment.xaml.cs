/*
 * Hosts one tab per channel in MainTab. Each tab holds a Frame that navigates to a
 * Page_ChildrenEquipment whose DataContext is that channel's ChanelData. RemovePage and
 * RefreshPage reach the page through that chain (tab, frame, page), and RemovePage and Click_Test
 * take the model from it. AddModel adds one tab, RefreshPage destroys every page and rebuilds the
 * tabs from CommonData._ListData, and RemovePage takes down the tab whose page holds a given
 * model. Click_Test removes nothing itself; it hands the matched model to the EventRemovePage
 * delegate.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;

namespace SmartFlow
{
    /// <summary>
    /// Page_Equipment.xaml 的交互逻辑
    /// </summary>
    public partial class Page_Equipment : System.Windows.Controls.Page
    {
        public Page_Equipment()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Callback slot assigned from outside; its signature carries a model and a flag for
        /// whether that model is new.
        /// </summary>
        public delegate void HandleInterfaceUpdateDelagate(ChanelData model,bool bIsNew);
        public HandleInterfaceUpdateDelagate RefreshDataPage;

        /// <summary>
        /// Assigned from outside; Click_Test calls it with the model of the tab it matched.
        /// </summary>
        public delegate void HandleRefreshPage(ChanelData model);
        public HandleRefreshPage EventRemovePage;

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Sets the shared CommonData flag when this page loads.
            CommonData._bIsLoaded = true;
        }

        public void RemovePage(ChanelData model)
        {
            foreach (System.Windows.Controls.TabItem item in MainTab.Items)
            {
                System.Windows.Controls.Frame pageFrm = (System.Windows.Controls.Frame)item.Content;
                // The page is recovered from the frame's navigation content, and its model is
                // compared by reference.
                Page_ChildrenEquipment page = (Page_ChildrenEquipment)pageFrm.NavigationService.Content;
                ChanelData _model = (ChanelData)page.DataContext;
                if (_model == model)
                {
                    // The page's own teardown runs before its tab leaves MainTab. The break is
                    // needed because Items must not change while the foreach is still enumerating
                    // it.
                    page.DestroyPage();
                    MainTab.Items.Remove(item);
                    break;
                }
            }
            // With no tabs left, the light gray background set by AddModel goes back to
            // transparent.
            if (MainTab.Items.Count <= 0) MainTab.Background = System.Windows.Media.Brushes.Transparent;
        }

        public void AddModel(ChanelData model)
        {
            System.Windows.Controls.TabItem item = new System.Windows.Controls.TabItem();
            item.Style = (System.Windows.Style)FindResource("TabItemStyle");
            item.Width = 120;
            item.Height = 38;
            // The header is "Device" followed by ByteChannel, so channel 3 gives Device3;
            // Click_Test matches tabs by this exact text.
            item.Header = "Device" + model.ByteChannel.ToString();
            System.Windows.Controls.Frame frm = new System.Windows.Controls.Frame();
            frm.NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden;
            frm.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            frm.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            frm.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
            frm.VerticalContentAlignment = System.Windows.VerticalAlignment.Top;
            // An interval below 10 is replaced by 1000 on the model itself, so a value of 5
            // becomes 1000 and keeps that value for later rebuilds.
            if (model.IInterval < 10) model.IInterval = 1000;
            Page_ChildrenEquipment page = new Page_ChildrenEquipment(model.IInterval);
            page.DataContext = model;
            frm.NavigationService.Navigate(page);
            item.Content = frm;
            MainTab.Items.Add(item);
            MainTab.SelectedIndex = MainTab.Items.IndexOf(item);
            MainTab.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 245, 245, 245));
            // Timer and group setup run only after the page is bound to its model and shown,
            // leaving the flow group enabled and the Famen group disabled.
            page.RefreshTimer();
            page.SetFlowGroupEnable(true);
            page.SetFamenGroupEnable(false);
        }

        public void RefreshPage()
        {
            foreach (System.Windows.Controls.TabItem item in MainTab.Items)
            {
                System.Windows.Controls.Frame pageFrm = (System.Windows.Controls.Frame)item.Content;
                Page_ChildrenEquipment page = (Page_ChildrenEquipment)pageFrm.NavigationService.Content;
                // Every existing page is torn down before the tabs are cleared. The loop below
                // then builds one tab per model in the same way as AddModel and leaves the last
                // one selected.
                page.DestroyPage();
            }
            MainTab.Background = System.Windows.Media.Brushes.Transparent;

            MainTab.Items.Clear();

            foreach (ChanelData model in CommonData._ListData)
            {
                System.Windows.Controls.TabItem item = new System.Windows.Controls.TabItem();
                item.Style = (System.Windows.Style)FindResource("TabItemStyle");
                item.Width = 120;
                item.Height = 38;
                item.Header = "Device" + model.ByteChannel.ToString();
                System.Windows.Controls.Frame frm = new System.Windows.Controls.Frame();
                frm.NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden;
                frm.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                frm.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                frm.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                frm.VerticalContentAlignment = System.Windows.VerticalAlignment.Top;
                if (model.IInterval < 10) model.IInterval = 1000;
                Page_ChildrenEquipment page = new Page_ChildrenEquipment(model.IInterval);
                page.DataContext = model;
                frm.NavigationService.Navigate(page);
                item.Content = frm;
                MainTab.Items.Add(item);
                MainTab.SelectedIndex = MainTab.Items.IndexOf(item);
                MainTab.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 245, 245, 245));
                page.RefreshTimer();
                page.SetFlowGroupEnable(true);
                page.SetFamenGroupEnable(false);
            }
        }

        private void Click_Test(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.Button btn = (System.Windows.Controls.Button)sender;
            // The clicked button sits in a StackPanel whose txt_Byte TextBlock holds a header
            // text; the first tab with exactly that header supplies the model.
            System.Windows.Controls.StackPanel pan = (System.Windows.Controls.StackPanel)btn.Parent;
            System.Windows.Controls.TextBlock txt = (System.Windows.Controls.TextBlock)pan.FindName("txt_Byte");
            foreach (System.Windows.Controls.TabItem itemIter in MainTab.Items)
            {
                if (itemIter.Header.ToString() == txt.Text)
                {
                    System.Windows.Controls.Frame pageFrm = (System.Windows.Controls.Frame)itemIter.Content;
                    Page_ChildrenEquipment page = (Page_ChildrenEquipment)pageFrm.NavigationService.Content;
                    EventRemovePage((ChanelData)page.DataContext);
                    break;
                }
            }
        }
    }
}
