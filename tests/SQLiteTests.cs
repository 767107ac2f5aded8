/*
 * Checks the offline record store in Common_SQLite: inserting rows, testing whether a batch name
 * is free, listing batches with their time range, counting and paging rows, and deleting a batch.
 * Calls made before InitOffLineDatabase or against an empty store are also covered. StoreBatch is
 * shared with the export checks.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xunit;

namespace SmartFlow.Tests
{
    public class SQLiteTests : TempFolder
    {
        /// <summary>
        /// Stores count rows of a batch, one second apart from start.
        /// </summary>
        internal static void StoreBatch(string batch, int count, DateTime start)
        {
            for (int i = 0; i < count; i++)
            {
                // The flow value rises by 1 per row, from 1.5, so rows stay distinguishable.
                ExportData row = new ExportData(batch, "1", (1.5 + i).ToString(), "20.125", "25.3", "N2",
                    start.AddSeconds(i).ToString("yyyy-MM-dd HH:mm:ss"));
                Assert.True(Common_SQLite.OffLine_InsertLog(row));
            }
        }

        [Fact]
        public void Records_StoreListCountPageAndRemoveBatches()
        {
            Assert.True(Common_SQLite.InitOffLineDatabase());
            DateTime start = new DateTime(2026, 3, 1, 10, 0, 0);
            StoreBatch("B1", 150, start);
            StoreBatch("B2", 2, start.AddDays(1));

            // SearchExits returns false for a used name and true for a free one.
            Assert.False(Common_SQLite.OffLine_SearchExits("B1"));
            Assert.True(Common_SQLite.OffLine_SearchExits("free"));

            ObservableCollection<string> names = Common_SQLite.OffLine_SearchLogBatch();
            Assert.Equal(new[] { "B1", "B2" }, names.OrderBy(n => n));
            LogData log = Common_SQLite.OffLine_SearchLogBatch(names).Single(l => l.LogName == "B1");
            Assert.Equal(start, log.LogMinTime);
            Assert.Equal(start.AddSeconds(149), log.LogMaxTime);
            // B1's records span 149 seconds, and the stored time length for them is 2.
            Assert.Equal(2, log.TimeLength);

            Assert.Equal(150, Common_SQLite.OffLine_ExportLogByBatchCount("B1"));
            // Pages hold 100 rows, so page 1 holds the remaining 50 and page 2 returns null.
            Assert.Equal(100, Common_SQLite.OffLine_ExportLogByBatchByPage("B1", 0).Count);
            ObservableCollection<ExportData> last = Common_SQLite.OffLine_ExportLogByBatchByPage("B1", 1);
            Assert.Equal(50, last.Count);
            Assert.Equal("N2", last[0].StrFlowType);
            Assert.Null(Common_SQLite.OffLine_ExportLogByBatchByPage("B1", 2));

            Common_SQLite.OffLine_RemoveLogByBatch("B2");
            Assert.Equal(0, Common_SQLite.OffLine_ExportLogByBatchCount("B2"));
            // Once B2 is deleted, its name counts as free again.
            Assert.True(Common_SQLite.OffLine_SearchExits("B2"));
            Assert.Equal(new[] { "B1" }, Common_SQLite.OffLine_SearchLogBatch());
        }

        [Fact]
        public void Records_BeforeInitAndWhenEmpty()
        {
            // Clearing both fields makes the store behave as if it were never opened, so insert
            // and search return false.
            Common_SQLite.OffLineDB = null;
            Common_SQLite.OffLineDB_File = null;
            Assert.False(Common_SQLite.OffLine_InsertLog(new ExportData("B", "1", "1", "1", "1", "Air", "2026-01-01 00:00:00")));
            Assert.False(Common_SQLite.OffLine_SearchExits("B"));

            Assert.True(Common_SQLite.InitOffLineDatabase());
            // An opened but empty store lists null and counts 0 rows.
            Assert.Null(Common_SQLite.OffLine_SearchLogBatch());
            Assert.Equal(0, Common_SQLite.OffLine_ExportLogByBatchCount("B"));
        }
    }
}
