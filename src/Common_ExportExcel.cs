/*
 * Writes log records (batch, channel, flow, total flow, temperature, gas type, time) and other
 * lists into Excel workbooks through NPOI, and reads workbook sheets back into DataTable or
 * DataSet objects. Each export takes the given path or asks for one through GetSaveFilePath.
 * GetIsCompatible and CreateWorkbook then pick HSSF for ".xls" and XSSF otherwise. Header row 0 is
 * written, then one row per record from row 1, and the file is created or overwritten with
 * FileMode.Create. The paged export reports through the static UpdateUIDelegate and TaskCallBack,
 * which must be assigned before it runs. Imports load a workbook from a stream, and
 * GetDataTableFromSheet maps the header row to columns and later rows to DataRows.
 */
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Text;
using static SmartFlow.Common_PublicParameter;

namespace SmartFlow
{
    /// <summary>
    /// Mixes static members (the exports other than the generic one, the path and workbook helpers,
    /// and the converters) with instance members (the imports, GetDataTableFromSheet and the
    /// generic export), so the latter need an instance of the class.
    /// </summary>
    public class Common_ExportExcel
    {
        //开启主线程委托
        public static UpdateUI UpdateUIDelegate;
        //开启主线程方案，完成后主线程回调
        public static AccomplishTask TaskCallBack;

        /// <summary>
        /// Receives a status title and a step; in the paged export the step is the sheet row number
        /// being written, so it also counts exported records.
        /// </summary>
        public delegate void UpdateUI(string title, int step); //导出界面模型委托
        /// <summary>
        /// Signals that the paged export has finished, whether or not a file was written.
        /// </summary>
        public delegate void AccomplishTask(); //任务完成

        /// <summary>
        /// 分页导出
        /// </summary>
        /// <param name="argu">导出参数（ModelForThread）</param>
        public static void ExportToExcelByPageForThread(object argu)
        {
            // The parameter is typed object so the method fits a parameterized thread entry point.
            // It must be a ModelForThread; any other object makes the cast yield null, and the
            // field read then throws.
            int iCount = (argu as ModelForThread).iCount;
            string strBatch = (argu as ModelForThread).strBatch;
            string sheetName = (argu as ModelForThread).sheetName;
            string filePath = (argu as ModelForThread).filePath;

            // With no records or no file chosen, TaskCallBack still runs so the caller is released.
            if (iCount <= 0)
            {
                TaskCallBack();
                return;
            }

            // An empty path opens the save dialog; GetSaveFilePath returns null on cancel, which
            // the next check turns into an early finish.
            if (string.IsNullOrEmpty(filePath))
            {
                filePath = GetSaveFilePath();
            }

            if (string.IsNullOrEmpty(filePath))
            {
                TaskCallBack();
                return;
            }

            UpdateUIDelegate("初始化……", 0);
            // Only a path ending in ".xls" gives an HSSF workbook, so paths from the dialog, which
            // filters on .xlsx, always give XSSF.
            bool isCompatible = GetIsCompatible(filePath);
            IWorkbook workbook = CreateWorkbook(isCompatible);
            ICellStyle defaultCellStyle = GetCellStyle(workbook);

            //构造样式
            ICellStyle style = workbook.CreateCellStyle();
            style.Alignment = HorizontalAlignment.Center;
            style.VerticalAlignment = VerticalAlignment.Center;
            style.FillForegroundColor = HSSFColor.Lime.Index;
            style.FillPattern = FillPattern.SolidForeground;
            style.BorderLeft = BorderStyle.Thin;
            style.BorderRight = BorderStyle.Thin;
            style.BorderTop = BorderStyle.Thin;
            style.BorderBottom = BorderStyle.Thin;

            IFont font = workbook.CreateFont();
            font.IsBold = true;
            style.SetFont(font);

            // Same look as style plus a two-decimal number format; below it is set only on the
            // header cells of columns 3 to 5, while the data cells in those columns keep the
            // default style.
            ICellStyle doubleCellStyle = workbook.CreateCellStyle();
            doubleCellStyle.Alignment = HorizontalAlignment.Center;
            doubleCellStyle.VerticalAlignment = VerticalAlignment.Center;
            doubleCellStyle.FillForegroundColor = HSSFColor.Lime.Index;
            doubleCellStyle.FillPattern = FillPattern.SolidForeground;
            doubleCellStyle.BorderLeft = BorderStyle.Thin;
            doubleCellStyle.BorderRight = BorderStyle.Thin;
            doubleCellStyle.BorderTop = BorderStyle.Thin;
            doubleCellStyle.BorderBottom = BorderStyle.Thin;
            doubleCellStyle.DataFormat = HSSFDataFormat.GetBuiltinFormat("0.00");
            IFont doubleFont = workbook.CreateFont();
            doubleFont.IsBold = true;
            doubleCellStyle.SetFont(doubleFont);

            ISheet sheet = workbook.CreateSheet(sheetName);
            IRow row = sheet.CreateRow(0);

            UpdateUIDelegate("绘制文件头……", 0);
            // Writes the eight header titles into row 0; the default branch is never reached
            // because j stays within 0 to 7.
            for (int j = 0; j < 8; j++)
            {
                ICell cell = row.CreateCell(j);
                switch (j)
                {
                    case 0:
                        cell.SetCellValue("序号");
                        break;
                    case 1:
                        cell.SetCellValue("批次");
                        break;
                    case 2:
                        cell.SetCellValue("通道");
                        break;
                    case 3:
                        cell.CellStyle = doubleCellStyle;
                        cell.SetCellValue("瞬时流量");
                        break;
                    case 4:
                        cell.CellStyle = doubleCellStyle;
                        cell.SetCellValue("累积流量");
                        break;
                    case 5:
                        cell.CellStyle = doubleCellStyle;
                        cell.SetCellValue("工作温度");
                        break;
                    case 6:
                        cell.SetCellValue("气体类型");
                        break;
                    case 7:
                        cell.SetCellValue("记录时间");
                        break;
                    default:
                        cell.SetCellValue("");
                        break;
                }
            }

            UpdateUIDelegate("获取数据……", 0);
            // Row counter kept as a double and cast to int for row creation; it starts at 1
            // because row 0 holds the header, and its text form ("1", "2", …) becomes the serial
            // number in column 0.
            double i = 1;
            // The last part page is read too: 150 rows are two pages.
            for (int m = 0; m < (iCount + 99) / 100; m++)
            {
                // m is the zero-based page number; the page size of 100 assumed by the loop bound
                // must match what this query returns per page.
                ObservableCollection<ExportData> list = Common_SQLite.OffLine_ExportLogByBatchByPage(strBatch, m);

                // An empty or null page ends the read early, so the sheet can end up with fewer
                // rows than iCount.
                if (list == null || list.Count <= 0)
                {
                    break;
                }

                foreach (ExportData item in list)
                {
                    // Called once per record with the row about to be written, so the last step
                    // shown equals the number of records written.
                    UpdateUIDelegate("导出数据中……", (int)i);
                    IRow dataRow = sheet.CreateRow((int)i);

                    dataRow.CreateCell(0).SetCellValue(i.ToString());
                    dataRow.CreateCell(1).SetCellValue(item.BatchName.ToString());
                    dataRow.CreateCell(2).SetCellValue(item.ByteChannel.ToString());

                    // Each of the three numeric columns gets a cell only when the value's text
                    // parses as a double; otherwise that cell is not created and stays blank. The
                    // parsed outValue is not used; the value is converted again from its text.
                    double outValue = -1;
                    if (double.TryParse(item.DFlow.ToString(), out outValue))
                    {
                        dataRow.CreateCell(3).SetCellValue(Convert.ToDouble(item.DFlow.ToString()));
                    }

                    if (double.TryParse(item.DAllFlow.ToString(), out outValue))
                    {
                        dataRow.CreateCell(4).SetCellValue(Convert.ToDouble(item.DAllFlow.ToString()));
                    }

                    if (double.TryParse(item.DTemperature.ToString(), out outValue))
                    {
                        dataRow.CreateCell(5).SetCellValue(Convert.ToDouble(item.DTemperature.ToString()));
                    }

                    dataRow.CreateCell(6).SetCellValue(item.StrFlowType.ToString());
                    dataRow.CreateCell(7).SetCellValue(item.dtRecordTime.ToString());
                    i++;
                }
            }

            // i is now one past the last data row, i.e. the record count plus one.
            UpdateUIDelegate("保存文件中……", (int)i);
            try
            {
                //创建文件 
                using (FileStream file = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
                {
                    workbook.Write(file);
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged; the exception is not rethrown, so the caller learns
                // of a failure only from this log.
                Common_LogHelper.WriteLine("Export the EXCEL：" + ex.Message);
            }
            finally
            {
                sheet = null;
                row = null;
                workbook = null;
                // Runs after both a successful and a failed write, so the completion callback
                // fires exactly once on this path.
                TaskCallBack();
            }
        }

        public static string GetSaveFilePath()
        {
            // Shows a modal Windows Forms save dialog and returns the chosen path, or null if the
            // user does not press OK.
            System.Windows.Forms.SaveFileDialog saveFileNameDialog = new System.Windows.Forms.SaveFileDialog();
            // Default name carries a timestamp down to seconds, e.g. 导出数据_2024_01_02_030405 at
            // 03:04:05, so repeated exports do not suggest the same name within a second.
            saveFileNameDialog.FileName = "导出数据_" + DateTime.Now.ToString("yyyy_MM_dd_HHmmss");
            saveFileNameDialog.Filter = "Excel Office2007及以上(*.xlsx)|*.xlsx";
            saveFileNameDialog.FilterIndex = 0;
            // The dialog asks before overwriting, which matters because the exports open the file
            // with FileMode.Create.
            saveFileNameDialog.OverwritePrompt = true;
            //如果需要，设置文件对话框显示的初始目录
            saveFileNameDialog.InitialDirectory = "c://";

            string strFileName = null;
            if (saveFileNameDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                strFileName = saveFileNameDialog.FileName;
            }
            return strFileName;
        }

        private static bool GetIsCompatible(string filePath)
        {
            // Case-insensitive suffix test: "a.XLS" gives true, "a.xlsx" gives false because it
            // does not end with ".xls", and any other extension also gives false and so leads to
            // XSSF.
            return filePath.EndsWith(".xls", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// true gives the binary .xls format (HSSF), false the .xlsx format (XSSF); the choice must
        /// match the extension or the file will not open as written.
        /// </summary>
        private static IWorkbook CreateWorkbook(bool isCompatible)
        {
            //判断是否为excel 2007以下版本
            if (isCompatible)
            {
                return new HSSFWorkbook();
            }
            else
            {
                return new XSSFWorkbook();
            }
        }

        /// <summary>
        /// Loads an existing workbook from the stream; the object argument must be a Stream or the
        /// cast throws, and isCompatible must match the stream's real format.
        /// </summary>
        private static IWorkbook CreateWorkbook(bool isCompatible, object stream)
        {
            if (isCompatible)
            {
                return new HSSFWorkbook((Stream)stream);
            }
            else
            {
                return new XSSFWorkbook((Stream)stream);
            }
        }

        /// <summary>
        /// Solid grey fill used for the header cells of the generic export; the other exports also
        /// create it but style their headers themselves.
        /// </summary>
        private static ICellStyle GetCellStyle(IWorkbook workbook)
        {
            ICellStyle style = workbook.CreateCellStyle();
            style.FillPattern = FillPattern.SolidForeground;
            style.FillForegroundColor = HSSFColor.Grey25Percent.Index;
            return style;
        }

        /// <summary>
        /// 导出Excel文件
        /// </summary>
        /// <param name="list">要导出数据列表</param>
        /// <param name="sheetName">数据表名称</param>
        /// <param name="filePath">要保存的Excel文件路径；如果传入的filePath为空，则在导出时会打开文件保存对话框</param>
        /// <returns>导出成功返回文件路径，否则返回null</returns>
        public static string ExportToExcel(ChanelData list, string sheetName, string filePath)
        {
            // An empty flow list returns null before any dialog or file work; a null list or a
            // null List_Flow would throw here.
            if (list.List_Flow.Count <= 0) return null;

            if (string.IsNullOrEmpty(filePath))
            {
                filePath = GetSaveFilePath();
            }

            if (string.IsNullOrEmpty(filePath)) return null;

            bool isCompatible = GetIsCompatible(filePath);
            IWorkbook workbook = CreateWorkbook(isCompatible);
            ICellStyle defaultCellStyle = GetCellStyle(workbook);

            ICellStyle style = workbook.CreateCellStyle();
            style.Alignment = HorizontalAlignment.Center; //水平居中
            style.VerticalAlignment = VerticalAlignment.Center; //垂直居中
            style.FillForegroundColor = HSSFColor.Lime.Index;
            style.FillPattern = FillPattern.SolidForeground;
            //设置边框
            style.BorderLeft = BorderStyle.Thin;
            style.BorderRight = BorderStyle.Thin;
            style.BorderTop = BorderStyle.Thin;
            style.BorderBottom = BorderStyle.Thin;
            IFont font = workbook.CreateFont();
            font.IsBold = true;
            style.SetFont(font);

            ISheet sheet = workbook.CreateSheet(sheetName);

            IRow row = sheet.CreateRow(0);
            // Every header cell here, unlike in the record exports, gets the bold centred style.
            for (int j = 0; j < 6; j++)
            {
                ICell cell = row.CreateCell(j);
                cell.CellStyle = style;
                switch (j)
                {
                    case 0:
                        cell.SetCellValue("序号");
                        break;
                    case 1:
                        cell.SetCellValue("工厂");
                        break;
                    case 2:
                        cell.SetCellValue("工作站");
                        break;
                    case 3:
                        cell.SetCellValue("通道");
                        break;
                    case 4:
                        cell.SetCellValue("数值");
                        break;
                    case 5:
                        cell.SetCellValue("日期");
                        break;
                    default:
                        cell.SetCellValue("");
                        break;
                }
            }

            int i = 1;
            // Only columns 0, 3, 4 and 5 receive data cells; columns 1 and 2 have headers but stay
            // blank in every row. All values are written as text, and the channel is the same
            // list-level value for each row.
            foreach (FlowData item in list.List_Flow)
            {
                IRow dataRow = sheet.CreateRow(i);

                dataRow.CreateCell(0).SetCellValue(i.ToString());
                dataRow.CreateCell(3).SetCellValue(list.ByteChannel.ToString());
                dataRow.CreateCell(4).SetCellValue(item.IFlow.ToString());
                dataRow.CreateCell(5).SetCellValue(item.DTNowDate.ToString());
                i++;
            }

            //创建文件 
            using (FileStream file = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
            {
                workbook.Write(file);
            }

            sheet = null;
            row = null;
            workbook = null;
            return filePath;
        }

        /// <summary>
        /// 导出Excel文件
        /// </summary>
        /// <param name="list">要导出数据列表</param>
        /// <param name="sheetName">数据表名称</param>
        /// <param name="filePath">要保存的Excel文件路径；如果传入的filePath为空，则在导出时会打开文件保存对话框</param>
        /// <returns>导出成功返回true，否则返回false</returns>
        public static bool ExportToExcel(ObservableCollection<ExportData> list, string sheetName, string filePath)
        {
            // Unlike the other list exports there is no empty-list check, so an empty list still
            // produces a file with only the header row.
            if (string.IsNullOrEmpty(filePath))
            {
                filePath = GetSaveFilePath();
            }

            // false here means the user cancelled the dialog or no path was given, without any
            // file work.
            if (string.IsNullOrEmpty(filePath)) return false;

            bool isCompatible = GetIsCompatible(filePath);
            IWorkbook workbook = CreateWorkbook(isCompatible);
            ICellStyle defaultCellStyle = GetCellStyle(workbook);

            //构造样式
            ICellStyle style = workbook.CreateCellStyle();
            style.Alignment = HorizontalAlignment.Center;
            style.VerticalAlignment = VerticalAlignment.Center;
            style.FillForegroundColor = HSSFColor.Lime.Index;
            style.FillPattern = FillPattern.SolidForeground;
            style.BorderLeft = BorderStyle.Thin;
            style.BorderRight = BorderStyle.Thin;
            style.BorderTop = BorderStyle.Thin;
            style.BorderBottom = BorderStyle.Thin;

            IFont font = workbook.CreateFont();
            font.IsBold = true;
            style.SetFont(font);

            ICellStyle doubleCellStyle = workbook.CreateCellStyle();
            doubleCellStyle.Alignment = HorizontalAlignment.Center;
            doubleCellStyle.VerticalAlignment = VerticalAlignment.Center;
            doubleCellStyle.FillForegroundColor = HSSFColor.Lime.Index;
            doubleCellStyle.FillPattern = FillPattern.SolidForeground;
            doubleCellStyle.BorderLeft = BorderStyle.Thin;
            doubleCellStyle.BorderRight = BorderStyle.Thin;
            doubleCellStyle.BorderTop = BorderStyle.Thin;
            doubleCellStyle.BorderBottom = BorderStyle.Thin;
            doubleCellStyle.DataFormat = HSSFDataFormat.GetBuiltinFormat("0.00");
            IFont doubleFont = workbook.CreateFont();
            doubleFont.IsBold = true;
            doubleCellStyle.SetFont(doubleFont);

            ISheet sheet = workbook.CreateSheet(sheetName);

            IRow row = sheet.CreateRow(0);
            for (int j = 0; j < 8; j++)
            {
                ICell cell = row.CreateCell(j);
                switch (j)
                {
                    case 0:
                        cell.SetCellValue("序号");
                        break;
                    case 1:
                        cell.SetCellValue("批次");
                        break;
                    case 2:
                        cell.SetCellValue("通道");
                        break;
                    case 3:
                        cell.CellStyle = doubleCellStyle;
                        cell.SetCellValue("瞬时流量");
                        break;
                    case 4:
                        cell.CellStyle = doubleCellStyle;
                        cell.SetCellValue("累积流量");
                        break;
                    case 5:
                        cell.CellStyle = doubleCellStyle;
                        cell.SetCellValue("工作温度");
                        break;
                    case 6:
                        cell.SetCellValue("气体类型");
                        break;
                    case 7:
                        cell.SetCellValue("记录时间");
                        break;
                    default:
                        cell.SetCellValue("");
                        break;
                }
            }

            double i = 1;
            // Same row layout as the paged export: serial text in column 0, numeric cells in 3 to
            // 5 only when parseable, text elsewhere.
            foreach (ExportData item in list)
            {
                IRow dataRow = sheet.CreateRow((int)i);

                dataRow.CreateCell(0).SetCellValue(i.ToString());
                dataRow.CreateCell(1).SetCellValue(item.BatchName.ToString());
                dataRow.CreateCell(2).SetCellValue(item.ByteChannel.ToString());

                double outValue = -1;
                if (double.TryParse(item.DFlow.ToString(), out outValue))
                {
                    dataRow.CreateCell(3).SetCellValue(Convert.ToDouble(item.DFlow.ToString()));
                }

                if (double.TryParse(item.DAllFlow.ToString(), out outValue))
                {
                    dataRow.CreateCell(4).SetCellValue(Convert.ToDouble(item.DAllFlow.ToString()));
                }

                if (double.TryParse(item.DTemperature.ToString(), out outValue))
                {
                    dataRow.CreateCell(5).SetCellValue(Convert.ToDouble(item.DTemperature.ToString()));
                }

                dataRow.CreateCell(6).SetCellValue(item.StrFlowType.ToString());
                dataRow.CreateCell(7).SetCellValue(item.dtRecordTime.ToString());
                i++;
            }

            // A write failure is logged, not rethrown, and returns false.
            try
            {
                //创建文件 
                using (FileStream file = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
                {
                    workbook.Write(file);
                }
            }
            catch (Exception ex)
            {
                Common_LogHelper.WriteLine("Export the EXCEL：" + ex.Message);
                return false;
            }
            finally
            {
                sheet = null;
                row = null;
                workbook = null;
            }
            // Reached only when the write succeeded, since the catch returns false.
            return true;
        }

        /// <summary>
        /// 将Excel文件中的数据读出到DataTable中
        /// </summary>
        /// <param name="excelFileStream">Excel文件流</param>
        /// <param name="sheetName">要读取的Excel工作簿名称</param>
        /// <param name="headerRowIndex">Excel工作表头所在行的索引；索引从0开始</param>
        /// <param name="isCompatible">Excel是否为2007以下版本：.xls文件返回true；.xlsx文件返回false</param>
        /// <returns>返回Excel工作表中的数据的DataTable</returns>
        public DataTable ImportFromExcel(Stream excelFileStream, string sheetName, int headerRowIndex, bool isCompatible)
        {
            //加载Excel工作簿
            IWorkbook workbook = CreateWorkbook(isCompatible, excelFileStream);
            //加载Excel工作表
            ISheet sheet = null;

            // A sheetName that parses as an integer is taken as a zero-based sheet index, so "0"
            // selects the first sheet and a sheet literally named "2" cannot be chosen by name.
            int outIndex = -1;
            if (int.TryParse(sheetName, out outIndex))
            {
                sheet = workbook.GetSheetAt(outIndex);
            }
            else
            {
                sheet = workbook.GetSheet(sheetName);
            }

            // A null lookup result returns null before any table is built; the stream is then left
            // for the caller to close.
            if (sheet == null) return null;

            // The stream is closed here after reading, so the caller cannot reuse it afterwards.
            DataTable dataTable = GetDataTableFromSheet(sheet, headerRowIndex);
            excelFileStream.Close();
            workbook = null;
            sheet = null;
            return dataTable;
        }

        /// <summary>
        /// 将Excel文件中的数据读出到DataTable中
        /// </summary>
        /// <param name="excelFilePath">Excel文件路径</param>
        /// <param name="sheetName">要读取的Excel工作簿名称</param>
        /// <param name="headerRowIndex">Excel工作表头所在行的索引；索引从0开始</param>
        /// <returns>返回Excel工作表中的数据的DataTable</returns>
        public DataTable ImportFromExcel(string excelFilePath, string sheetName, int headerRowIndex)
        {
            // The extension, not the content, decides which parser is used; the using block also
            // disposes the stream that the inner overload already closed.
            using (FileStream fileStream = File.OpenRead(excelFilePath))
            {
                bool isCompatible = GetIsCompatible(excelFilePath);
                return ImportFromExcel(fileStream, sheetName, headerRowIndex, isCompatible);
            }
        }

        /// <summary>
        /// 将Excel文件中的数据读出到DataTable中
        /// </summary>
        /// <param name="excelFileStream">Excel文件流</param>
        /// <param name="headerRowIndex">Excel工作表头所在行的索引；索引从0开始</param>
        /// <param name="isCompatible">Excel是否为2007以下版本：.xls文件返回true；.xlsx文件返回false</param>
        /// <returns>返回Excel文件数据的DataSet</returns>
        public DataSet ImportFromExcel(Stream excelFileStream, int headerRowIndex, bool isCompatible)
        {
            DataSet dataSet = new DataSet();
            //加载Excel工作簿
            IWorkbook workbook = CreateWorkbook(isCompatible, excelFileStream);

            // One DataTable per sheet in workbook order, each read with the same header row index,
            // so every sheet must have a header at that row.
            for (int i = 0; i < workbook.NumberOfSheets; i++)
            {
                ISheet sheet = workbook.GetSheetAt(i);
                DataTable dataTable = GetDataTableFromSheet(sheet, headerRowIndex);
                dataSet.Tables.Add(dataTable);
            }

            excelFileStream.Close();
            workbook = null;
            return dataSet;
        }

        /// <summary>
        /// 将Excel文件中的数据读出到DataTable中
        /// </summary>
        /// <param name="excelFilePath">Excel文件路径</param>
        /// <param name="headerRowIndex">Excel工作表头所在行的索引；索引从0开始</param>
        /// <returns>返回Excel文件数据的DataSet</returns>
        public DataSet ImportFromExcel(string excelFilePath, int headerRowIndex)
        {
            using (FileStream fileStream = File.OpenRead(excelFilePath))
            {
                bool isCompatible = GetIsCompatible(excelFilePath);
                return ImportFromExcel(fileStream, headerRowIndex, isCompatible);
            }
        }

        /// <summary>
        /// The header row must exist at headerRowIndex. Header cells are read as strings, and
        /// duplicate titles make Columns.Add throw because DataTable column names must be unique.
        /// </summary>
        private DataTable GetDataTableFromSheet(ISheet sheet, int headerRowIndex)
        {
            DataTable dataTable = new DataTable();
            //写入DataTable的列
            IRow headerRow = sheet.GetRow(headerRowIndex);
            // LastCellNum is one past the last cell index, so it serves as an exclusive bound.
            int cellCount = headerRow.LastCellNum;
            for (int j = headerRow.FirstCellNum; j < cellCount; j++)
            {
                // Columns stop at the first missing or blank header cell, and cellCount is cut
                // there, so cells to its right are ignored in every data row. Example: headers in
                // columns B, C, E give two columns, and column E is never read.
                if (headerRow.GetCell(j) == null || headerRow.GetCell(j).StringCellValue.Trim() == "")
                {
                    cellCount = j;
                    break;
                }

                DataColumn column = new DataColumn(headerRow.GetCell(j).StringCellValue);
                dataTable.Columns.Add(column);
            }

            // Data rows start right after the header and run through LastRowNum inclusive.
            for (int i = (headerRowIndex + 1); i <= sheet.LastRowNum; i++)
            {
                IRow row = sheet.GetRow(i);
                // A row is skipped when it is missing, holds no cell, or when the first cell it
                // actually holds has empty text. Cells[0] is the first stored cell, not necessarily
                // column A, and may hold a number.
                if (row != null && row.Cells.Count > 0 && !string.IsNullOrEmpty(row.Cells[0].ToString()))
                {
                    DataRow dataRow = dataTable.NewRow();
                    // Table columns count from the header's first cell.
                    for (int j = headerRow.FirstCellNum; j < cellCount; j++)
                    {
                        if (row.GetCell(j) != null)
                            dataRow[j - headerRow.FirstCellNum] = row.GetCell(j).ToString();
                    }
                    dataTable.Rows.Add(dataRow);
                }
            }

            return dataTable;
        }

        /// <summary>
        /// 导出Excel文件
        /// </summary>
        /// <typeparam name="T">要导出数据的类型</typeparam>
        /// <param name="data">要导出的数据列表</param>
        /// <param name="headerNameList">数据属性要导出的列的名称,【key：属性名 value：列名】</param>
        /// <param name="sheetName">数据表名称</param>
        /// <param name="filePath">要保存的Excel文件路径；如果传入的filePath为空，则在导出时会打开文件保存对话框</param>
        /// <returns>成功返回文件路径，否则返回null</returns>
        public string ExportToExcel<T>(List<T> data, IList<KeyValuePair<string, string>> headerNameList, string sheetName = "result"
            , string filePath = null) where T : class
        {
            // An empty list returns null before any dialog; a null list throws here.
            if (data.Count <= 0) return null;

            if (string.IsNullOrEmpty(filePath))
            {
                filePath = GetSaveFilePath();
            }

            if (string.IsNullOrEmpty(filePath)) return null;

            bool isCompatible = GetIsCompatible(filePath);
            IWorkbook workbook = CreateWorkbook(isCompatible);
            ICellStyle defaultCellStyle = GetCellStyle(workbook);

            ISheet sheet = workbook.CreateSheet(sheetName);

            IRow row = sheet.CreateRow(0);
            // The order of headerNameList fixes the column order; only its Value (the title) is
            // written here.
            for (int j = 0; j < headerNameList.Count; j++)
            {
                ICell cell = row.CreateCell(j);
                cell.SetCellValue(headerNameList[j].Value);
                cell.CellStyle = defaultCellStyle;
            }

            Type type = typeof(T);

            int i = 1;
            foreach (T item in data)
            {
                IRow dataRow = sheet.CreateRow(i);
                for (int j = 0; j < headerNameList.Count; j++)
                {
                    // Each Key must name a public property of T, or GetProperty returns null and
                    // the call throws. The property is looked up again for every cell.
                    var PropertyValue = type.GetProperty(headerNameList[j].Key).GetValue(item, null);
                    // A null property value becomes an empty string; every value is stored as
                    // text, so numbers and dates lose their cell type.
                    dataRow.CreateCell(j).SetCellValue((PropertyValue ?? "").ToString());
                }
                i++;
            }

            //创建文件 
            using (FileStream file = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
            {
                workbook.Write(file);
            }
            // No try: a write failure propagates, and only a successful write returns the path.
            sheet = null;
            row = null;
            workbook = null;
            return filePath;
        }

        /// <summary>
        /// Turns a zero-based column index into letters. index 0 gives "A", 25 gives "Z", 26 gives
        /// "AA", 701 gives "ZZ"; a negative index gives an empty string because the loop never
        /// runs.
        /// </summary>
        public static string ConvertColumnIndexToColumnName(int index)
        {
            // Shifts to one-based so A to Z map to 1 to 26 in the base-26 digits below.
            index++;
            const int LETTER_COUNT = 26;
            char[] result = new char[100];
            int times = 0;//字母长度
            //从人类的角度来看，数字26是最大Z。但从数拉的角度来看，26是从来没有实现，是假的数字，所以A到Z应加1

            //(index - 1) / 26，这样的话，AZ-AZ之間的除法数刚好是0到25的在26个数量级之内，而不经常-1的话，会是BA到BZ是26-51.因此，前两位数是这个计算问题。
            for (; index > 0; index = (index - 1) / LETTER_COUNT)
            {
                int remainder = index % LETTER_COUNT;//取余数
                // A remainder of 0 means the digit is Z (26); the (index - 1) in the loop step
                // then borrows that 26 back from the higher digit.
                if (remainder == 0) remainder = LETTER_COUNT;
                result[times++] = (char)('A' + remainder - 1);
            }
            StringBuilder sb = new StringBuilder(times);

            // Reversed so the most significant letter comes first.
            for (int j = times - 1; j >= 0; j--)
            {
                sb.Append(result[j]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// A null argument becomes an empty string, which fails both parses and ends in the thrown
        /// exception.
        /// </summary>
        public static DateTime ConvertDate(object date)
        {
            string s = (date ?? "").ToString();
            //尝试转换成日期格式
            DateTime outTime;
            // The current culture's parsing is tried first; the manual split below runs only when
            // it fails.
            if (DateTime.TryParse(s, out outTime))
            {
                return outTime;
            }
            else
            {
                try
                {
                    //如果转换不成功，可能是非标准的“yyyy-MM-dd”形式，
                    string flag = "";
                    // The separator is '-' if present, else '/'; with neither, flag stays empty
                    // and Split on no characters splits on whitespace instead.
                    if (s.Contains("-"))
                    {
                        flag = "-";
                    }
                    else if (s.Contains("/"))
                    {
                        flag = "/";
                    }

                    //进行切个，手动转换
                    string[] list = s.Split(flag.ToCharArray());
                    // The parts are read as month-day-year (month from part 0, day from part 1,
                    // year from part 2). Fewer than three parts or a non-numeric part throws, and
                    // the catch turns that into the generic date error. Convert.ToInt32 drops
                    // leading zeros, e.g. "07" becomes "7", and the padding below adds them back.
                    string year = Convert.ToString(Convert.ToInt32(list[2]));
                    string month = Convert.ToString(Convert.ToInt32(list[0]));
                    string day = Convert.ToString(Convert.ToInt32(list[1]));
                    //如果第一个字符传是4位，说明是年份在最前，就是以"yyyy-mm-dd"的形式。
                    if (month.Length == 4)
                    {
                        outTime = Convert.ToDateTime(date);
                    }
                    else
                    {
                        string strTime = "";
                        //如果转换后，不是2位，就在前面位数填0
                        if (year.Length == 1)
                        {
                            year = "0" + year;
                        }
                        if (month.Length == 1)
                        {
                            month = "0" + month;
                        }
                        if (day.Length == 1)
                        {
                            day = "0" + day;
                        }
                        // A two-digit year is put after "20", so it lands in 2000–2099; a four-digit
                        // year stays. Parts "5", "7", "3" give "2003-05-07".
                        strTime = (year.Length == 4 ? "" : "20") + year + "-" + month + "-" + day;
                        outTime = Convert.ToDateTime(strTime);
                    }
                }
                catch
                {
                    // Any failure in the fallback, whatever its cause, surfaces as this single
                    // exception type and message.
                    throw new Exception("日期格式不正确，转换日期失败！");
                }

                return outTime;
            }
        }

        /// <summary>
        /// Parses with the current culture; null or unparseable input throws instead of returning a
        /// default, so callers must catch it.
        /// </summary>
        public static decimal ConvertDecimal(object d)
        {
            string s = (d ?? "").ToString();

            decimal outValue;
            if (decimal.TryParse(s, out outValue))
            {
                return outValue;
            }
            else
            {
                throw new Exception("数字格式不正确，转换数字失败！");
            }
        }
    }
}
