/*
 * Checks Common_ExportExcel by writing workbooks and reading them back with its own
 * ImportFromExcel. The paged export takes its rows from the offline database that
 * SQLiteTests.StoreBatch fills, and the list export takes rows built in memory. Each case runs in
 * the fresh current directory that TempFolder makes. The checks cover both .xlsx and .xls files,
 * the empty and unwritable-file cases, and the helper converters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace SmartFlow.Tests
{
    public class ExportExcelTests : TempFolder
    {
        private int callBacks;

        /// <summary>
        /// Runs the thread body directly on the test thread with a do-nothing progress delegate.
        /// The count is reset on each run so it shows how often TaskCallBack fired.
        /// </summary>
        private void RunPagedExport(int iCount, string filePath)
        {
            callBacks = 0;
            Common_ExportExcel.UpdateUIDelegate = (title, step) => { };
            Common_ExportExcel.TaskCallBack = () => callBacks++;
            Common_ExportExcel.ExportToExcelByPageForThread(new ModelForThread { iCount = iCount, strBatch = "B1", sheetName = "B1", filePath = filePath });
        }

        [Fact]
        public void PagedExport_WritesEveryRowOfTheBatch()
        {
            Assert.True(Common_SQLite.InitOffLineDatabase());
            SQLiteTests.StoreBatch("B1", 150, new DateTime(2026, 3, 1, 10, 0, 0));
            string file = Path.Combine(Root, "b1.xlsx");

            // The 150 stored rows are read in pages of 100, as SQLiteTests checks, so the export
            // spans two pages.
            RunPagedExport(Common_SQLite.OffLine_ExportLogByBatchCount("B1"), file);

            Assert.Equal(1, callBacks);
            DataTable table = new Common_ExportExcel().ImportFromExcel(file, "B1", 0);
            Assert.Equal(150, table.Rows.Count);
            // The serial number runs on across pages, so the last row of the second page is 150.
            Assert.Equal("150", table.Rows[149]["序号"]);
            // Row 150 is 149 seconds after 10:00:00, which is 10:02:29.
            Assert.Equal("2026-03-01 10:02:29", table.Rows[149]["记录时间"]);

            // The older binary format takes the same styles.
            string xls = Path.Combine(Root, "b1.xls");
            // The stored batch from above is reused, and only the file extension changes.
            RunPagedExport(150, xls);
            Assert.Equal(150, new Common_ExportExcel().ImportFromExcel(xls, "B1", 0).Rows.Count);
        }

        [Fact]
        public void PagedExport_WithNoRowsStillCallsBack()
        {
            // With zero rows the callback still fires once, but no file is written.
            RunPagedExport(0, Path.Combine(Root, "none.xlsx"));

            Assert.Equal(1, callBacks);
            Assert.False(File.Exists(Path.Combine(Root, "none.xlsx")));
        }

        [Fact]
        public void ExportToExcel_WritesSheetsThatImportReadsBack()
        {
            ObservableCollection<ExportData> rows = new ObservableCollection<ExportData>
            {
                new ExportData("B1", "3", "1.5", "2.25", "24.5", "Ar", "2026-03-01 10:00:00"),
                new ExportData("B1", "3", "bad", "2.5", "24.5", "Ar", "2026-03-01 10:00:01")
            };
            string file = Path.Combine(Root, "rows.xlsx");
            Assert.True(Common_ExportExcel.ExportToExcel(rows, "rows", file));

            // The DataSet overload reads every sheet, and Single proves the export made exactly
            // one.
            DataSet set = new Common_ExportExcel().ImportFromExcel(file, 0);
            DataTable table = (DataTable)Assert.Single(set.Tables);
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("1.5", table.Rows[0]["瞬时流量"]);
            // A reading that is no number leaves its cell empty.
            Assert.Equal(DBNull.Value, table.Rows[1]["瞬时流量"]);
            string xls = Path.Combine(Root, "rows.xls");
            Assert.True(Common_ExportExcel.ExportToExcel(rows, "rows", xls));
            Assert.Equal(2, new Common_ExportExcel().ImportFromExcel(xls, "rows", 0).Rows.Count);
            // A file that cannot be written is no success.
            Assert.False(Common_ExportExcel.ExportToExcel(rows, "rows", Path.Combine(Root, "missing", "rows.xlsx")));

            string generic = Path.Combine(Root, "generic.xlsx");
            List<ExportData> list = new List<ExportData>(rows);
            var headers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("ByteChannel", "通道"),
                new KeyValuePair<string, string>("DAllFlow", "累积流量")
            };
            // The generic export writes the listed properties in order under the given titles, and
            // it returns the file path on success.
            Assert.Equal(generic, new Common_ExportExcel().ExportToExcel(list, headers, "data", generic));
            DataTable back = new Common_ExportExcel().ImportFromExcel(generic, "data", 0);
            // Values come back as text, so the second row's channel and total flow read "3" and
            // "2.5".
            Assert.Equal(new object[] { "3", "2.5" }, back.Rows[1].ItemArray);
            // An empty list yields null in place of a path.
            Assert.Null(new Common_ExportExcel().ExportToExcel(new List<ExportData>(), headers, "data", generic));
        }

        [Fact]
        public void Import_ReadsNumbersAndHeadersPastColumnA()
        {
            string file = Path.Combine(Root, "typed.xlsx");
            // The sheet is built by hand with its headers starting in column B, a numeric cell and
            // a trailing empty row.
            IWorkbook workbook = new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("data");
            IRow header = sheet.CreateRow(0);
            header.CreateCell(1).SetCellValue("通道");
            header.CreateCell(2).SetCellValue("气体类型");
            IRow first = sheet.CreateRow(1);
            first.CreateCell(1).SetCellValue(3);
            first.CreateCell(2).SetCellValue("N2");
            sheet.CreateRow(2);
            using (FileStream stream = File.Create(file))
            {
                workbook.Write(stream);
            }

            DataTable table = new Common_ExportExcel().ImportFromExcel(file, "data", 0);
            // The number 3 is read back as the text "3", and the empty row is skipped, leaving one
            // row.
            Assert.Equal(new object[] { "3", "N2" }, Assert.Single(table.Rows.Cast<DataRow>()).ItemArray);
        }

        [Fact]
        public void Converters_ColumnNamesDatesAndDecimals()
        {
            // Indexes are zero-based, so 25 is "Z" and 26 rolls over to "AA".
            Assert.Equal("A", Common_ExportExcel.ConvertColumnIndexToColumnName(0));
            Assert.Equal("Z", Common_ExportExcel.ConvertColumnIndexToColumnName(25));
            Assert.Equal("AA", Common_ExportExcel.ConvertColumnIndexToColumnName(26));

            Assert.Equal(new DateTime(2026, 5, 7), Common_ExportExcel.ConvertDate("2026-05-07"));
            // Bad input throws a plain Exception, not a parse-specific type.
            Assert.Throws<Exception>(() => Common_ExportExcel.ConvertDate("no date"));

            Assert.Equal(12.5m, Common_ExportExcel.ConvertDecimal("12.5"));
            Assert.Throws<Exception>(() => Common_ExportExcel.ConvertDecimal("12,5x"));
            // Null is rejected the same way as unparsable text.
            Assert.Throws<Exception>(() => Common_ExportExcel.ConvertDecimal(null));
        }
    }
}
