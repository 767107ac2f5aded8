/*
 * Shows the progress of an Excel export that runs on a separate thread. The constructor subscribes
 * to the static progress and completion events of Common_ExportExcel, and Window_Loaded starts the
 * worker with the export parameters. The handlers move each report onto the UI thread through the
 * Dispatcher, and Window_Closing removes the subscriptions. The count given to the constructor
 * becomes the progress bar's maximum.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SmartFlow
{
    /// <summary>
    /// Interaction logic for Window_Process.xaml
    /// </summary>
    public partial class Window_Process : Window
    {
        public int _iCount { get; set; }//迭代次数
        public string _Str_Batch { get; set; }//批次
        public string _Str_SheetName { get; set; }//表名
        public string _Str_filePath { get; set; }//表格位置
        public Window_Process(int iCount, string strBatch, string sheetName, string filePath)
        {
            InitializeComponent();
            // Static events keep this window reachable until Window_Closing removes the handlers.
            // Without that step, later exports would also call into windows that are already
            // closed.
            Common_ExportExcel.UpdateUIDelegate += ExeUpdateUIDelegate;//进度回调
            Common_ExportExcel.TaskCallBack += ExeTaskCallBack;//导出结束回调
            //赋值
            this._iCount = iCount;
            this._Str_Batch = strBatch;
            this._Str_SheetName = sheetName;
            this._Str_filePath = filePath;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MainProcess.Maximum = _iCount;
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.MainProcess.Value = 0;
                this.lab_Title.Content = "开始导出……";
                this.lab_Process.Content = " 0 / " + _iCount.ToString();
            }));

            ModelForThread _Model = new ModelForThread
            {
                iCount = this._iCount,
                strBatch = this._Str_Batch,
                sheetName = this._Str_SheetName,
                filePath = this._Str_filePath
            };
            // All four parameters travel in one ModelForThread because a ParameterizedThreadStart
            // takes a single object argument.
            Thread thExport = new Thread(new ParameterizedThreadStart(Common_ExportExcel.ExportToExcelByPageForThread));
            thExport.IsBackground = true;//改为后台线程，杜绝当线程未结束时，界面点击关闭时，子线程仍在运行
            // The apartment state can only be set before Start, so this line must stay ahead of
            // it.
            thExport.SetApartmentState(ApartmentState.STA);
            thExport.Start(_Model);//传入ModelForThread对象实参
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

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Common_ExportExcel.UpdateUIDelegate -= ExeUpdateUIDelegate;//进度回调
            Common_ExportExcel.TaskCallBack -= ExeTaskCallBack;//导出结束回调
        }

        /// <summary>
        /// 更新界面进度
        /// </summary>
        /// <param name="title"></param>
        /// <param name="step"></param>
        public void ExeUpdateUIDelegate(string title, int step)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Steps past the total are ignored, so the bar and the "n / total" text never go
                // beyond the maximum set in Window_Loaded.
                if (step <= _iCount)
                {
                    this.MainProcess.Value = step;
                    this.lab_Title.Content = title;
                    this.lab_Process.Content = step.ToString() + " / " + _iCount.ToString();
                }
            }));
        }

        /// <summary>
        /// 导出结束回调
        /// </summary>
        public void ExeTaskCallBack()
        {
            // This is called from the export side, so the close is marshalled to the UI thread.
            // Closing also runs Window_Closing, which drops both subscriptions.
            MessageBox.Show("Execution complete! ");
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.Close();
            }));
        }
    }
}
