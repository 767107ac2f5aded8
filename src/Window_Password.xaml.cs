/*
 * Dialog that accepts a four-character entry only if it equals the last four characters of the
 * bound ChanelData's _Str_SN, then sets _bIsRight and closes. The caller assigns DataContext
 * before showing it and reads _bIsRight, or handles Closing, afterwards. Save and Enter run the
 * checks, while cancel and close just close, so only a matching entry sets the flag.
 */
using System;
using System.Windows;

namespace SmartFlow
{
    /// <summary>
    /// Window_Password.xaml 的交互逻辑
    /// </summary>
    public partial class Window_Password : Window
    {
        /// <summary>
        /// Stays false on cancel or on any failed check, and becomes true only just before the
        /// closing call on success.
        /// </summary>
        public bool _bIsRight { get; set; }

        public Window_Password()
        {
            InitializeComponent();
            _bIsRight = false;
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
            txt_Pwd.Focus();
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
            // The untrimmed value is checked here; all-blank input passes this test but then fails
            // the length check below.
            if (String.IsNullOrEmpty(txt_Pwd.Password))
            {
                MessageBox.Show("Password cannot be empty!  ");
                return;
            }
            // Surrounding whitespace is ignored, so " 1234 " is accepted and compared as "1234".
            if (txt_Pwd.Password.Trim().Length != 4)
            {
                MessageBox.Show("Please enter a valid four-digit password! ");
                return;
            }

            // DataContext must be a ChanelData, or this cast throws.
            var model = (ChanelData)this.DataContext;
            if (String.IsNullOrEmpty(model._Str_SN))
            {
                MessageBox.Show("The device is not working properly! ");
                return;
            }
            // Guarantees that Substring below gets a start index of zero or more.
            if (model._Str_SN.Length <4)
            {
                MessageBox.Show("Exception in system information! ");
                return;
            }

            string stSN = model._Str_SN;
            // Example: a serial of "AB123456" gives "3456", and the trimmed entry must equal it
            // exactly, case included.
            stSN = stSN.Substring(stSN.Length - 4);
            if (stSN != txt_Pwd.Password.Trim())
            {
                MessageBox.Show("Wrong password!");
                return;
            }

            // Set before Close so that Closing handlers already see success.
            _bIsRight = true;
            this.Close();
        }


        //回车
        private void KeyDown_Login(object sender, System.Windows.Input.KeyEventArgs e)
        {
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
