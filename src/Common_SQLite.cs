/*
 * Keeps flow records in a local SQLite file and offers static helpers to create, query, page,
 * count and delete them by batch name. InitOffLineDatabase must run first: it sets the shared
 * OffLineDB_File path and OffLineDB connection string that every other method reads, and
 * CheckOffLineDB refuses to proceed while either is empty. Each helper opens its own connection
 * from that string, runs its statements, closes it, and reports failure by logging the exception
 * message through Common_LogHelper and returning false, null or 0 instead of throwing. All rows
 * live in one MFC table whose columns are declared as text.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.IO;

namespace SmartFlow
{
    /// <summary>
    /// The only state carried between calls is the two path properties, which stay null until
    /// InitOffLineDatabase assigns them.
    /// </summary>
    public static class Common_SQLite
    {
        /// <summary>
        /// 获取或设置离线数据库路径
        /// </summary>
        public static string OffLineDB { get; set; }

        /// <summary>
        /// 获取或设置离线数据库文件名-新库写在当前目录下的Database\MFC.db文件
        /// </summary>
        public static string OffLineDB_File { get; set; }

        /// <summary>
        /// 初始化数据库
        /// </summary>
        /// <returns></returns>
        public static bool InitOffLineDatabase()
        {
            // Builds the database path under the current working directory, creates the Database
            // folder if needed, records the path and connection string, then makes sure the MFC
            // table exists. Returns true on success; any exception is logged and yields false.
            SQLiteConnection oleConn = null;
            try
            {

                //初始化数据库
                //判断是否存在目录
                string strDataDir = Directory.GetCurrentDirectory() + @"\Database\";
                // The folder is created only when absent; the path uses backslashes, so a working
                // directory of C:\App gives C:\App\Database\MFC.db.
                if (!Directory.Exists(strDataDir))
                {
                    Directory.CreateDirectory(strDataDir);
                }
                //判断是否存在文件
                strDataDir += "MFC.db";
                // Both properties are assigned before any database work, so they stay set even if
                // opening the file or creating the table fails later, and CheckOffLineDB will then
                // accept them.
                OffLineDB_File = strDataDir;
                // FailIfMissing=false lets Open create the file when it does not exist; Pooling
                // reuses underlying connections across the many short-lived ones the helpers open;
                // Journal Mode=WAL selects write-ahead journaling.
                OffLineDB = @"Data Source =" + OffLineDB_File + ";Pooling=true;FailIfMissing=false;Journal Mode=WAL";

                using (oleConn = new SQLiteConnection(OffLineDB))
                {
                    lock (oleConn)
                    {
                        oleConn.Open();
                        // IF NOT EXISTS makes repeated initialisation harmless: an existing table
                        // and its rows are left untouched. Every column, RecordTime and the flow
                        // values included, is declared varchar, so the later Min and Max on
                        // RecordTime compare strings.
                        string strCreate = "CREATE TABLE IF NOT EXISTS MFC(id varchar(50), BatchName varchar(120), ByteChanel varchar(20)," +
                            "FlowData varchar(20),FlowAllData varchar(20),FlowTemperature varchar(20),FlowType varchar(20),RecordTime varchar(50) );";
                        SQLiteCommand oleCmdCreate = new SQLiteCommand(strCreate, oleConn);
                        oleCmdCreate.ExecuteNonQuery();
                        oleConn.Close();
                    }              
                }
            }
            catch (Exception oleEx)
            {
                //关闭连接
                if (oleConn != null)
                {
                    lock (oleConn)
                    {
                        oleConn.Close();
                    }
                }
                Common_LogHelper.WriteLine("Database：" + oleEx.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 检查数据库文件是否存在，不存在时初始化
        /// </summary>
        /// <returns></returns>
        public static bool CheckOffLineDB()
        {
            // Returns false while InitOffLineDatabase has never set the path or connection string,
            // so every helper below stops with its own failure value. If the file was removed
            // after initialisation it is recreated with an empty table; the result of that call is
            // not checked, so true is returned either way.
            if (string.IsNullOrEmpty(OffLineDB_File) || string.IsNullOrEmpty(OffLineDB))
                return false;

            //判断文件是否存在
            if (!File.Exists(OffLineDB_File))
                InitOffLineDatabase();

            return true;
        }

        /// <summary>
        /// 检查批次在数据库中是否存在,如果存在则返回假,反之则返回真。
        /// </summary>
        /// <param name="strBatchName"></param>
        /// <returns></returns>
        public static bool OffLine_SearchExits(string strBatchName)
        {
            // The result is inverted: true means no MFC row carries this batch name, false means
            // at least one does. Because an unready database or any exception also returns false,
            // false alone does not prove the batch exists.
            if (!CheckOffLineDB()) return false;

            SQLiteConnection oleConn = null;
            try
            {
                using (oleConn = new SQLiteConnection(OffLineDB))
                {
                    lock (oleConn)
                    {
                        oleConn.Open();
                        string strComand = "select * from MFC where BatchName = @BatchName;";
                        SQLiteCommand oleCmd = new SQLiteCommand(oleConn);
                        oleCmd.CommandText = strComand;
                        // A null name is bound as an empty string, so it matches only rows whose
                        // BatchName is empty; the same substitution is used by the other lookups
                        // by batch.
                        oleCmd.Parameters.AddWithValue("@BatchName", strBatchName ?? string.Empty);
                        SQLiteDataReader oleSDReader = oleCmd.ExecuteReader();
                        // Only the presence of a row matters; HasRows is checked without reading
                        // any row.
                        if (oleSDReader.HasRows)
                        {
                            //关闭连接
                            oleSDReader.Close();
                            oleConn.Close();
                            return false;
                        }

                        oleSDReader.Close();
                        oleConn.Close();
                    }

                }
            }
            catch (Exception oleEx)
            {
                //关闭连接
                if (oleConn != null)
                {
                    lock (oleConn)
                    {
                        oleConn.Close();
                    }
                }
                Common_LogHelper.WriteLine("Database：" + oleEx.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 数据库操作，执行SQLite语句
        /// </summary>
        /// <param name="strSql">SQLite语句</param>
        /// <returns></returns>
        public static bool OffLine_OperationDB(string strSql)
        {
            // Runs caller-built SQL text as given, with no parameters. Success means at least one
            // row was affected, so an UPDATE or DELETE that matches nothing returns false even
            // though it ran without error.
            if (!CheckOffLineDB()) return false;

            SQLiteConnection oleConn = null;
            try
            {
                using (oleConn = new SQLiteConnection(OffLineDB))
                {
                    lock (oleConn)
                    {
                        oleConn.Open();
                        SQLiteCommand oleCmd = new SQLiteCommand(oleConn);
                        oleCmd.CommandText = strSql;
                        int iResult = oleCmd.ExecuteNonQuery();
                        oleConn.Close();
                        if (iResult <= 0)
                        {
                            return false;
                        }
                    }

                }
            }
            catch (Exception oleEx)
            {
                //关闭连接
                if (oleConn != null)
                {
                    lock (oleConn)
                    {
                        oleConn.Close();
                    }
                }
                Common_LogHelper.WriteLine("Database：" + oleEx.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 插入一条记录数据
        /// </summary>
        /// <param name="exportData">记录数据</param>
        /// <returns></returns>
        public static bool OffLine_InsertLog(ExportData exportData)
        {
            // Writes one record per call. A fresh GUID string becomes the id, so inserting the
            // same data twice produces two separate rows.
            if (!CheckOffLineDB()) return false;

            SQLiteConnection oleConn = null;
            try
            {
                using (oleConn = new SQLiteConnection(OffLineDB))
                {
                    lock (oleConn)
                    {
                        oleConn.Open();
                        string strComand = "insert into MFC(id,BatchName,ByteChanel,FlowData,FlowAllData,FlowTemperature,FlowType,RecordTime) " +
                            "values(@id,@BatchName,@ByteChanel,@FlowData,@FlowAllData,@FlowTemperature,@FlowType,@RecordTime);";
                        SQLiteCommand oleCmd = new SQLiteCommand(oleConn);
                        oleCmd.CommandText = strComand;
                        oleCmd.Parameters.AddWithValue("@id", Guid.NewGuid().ToString());
                        // Values are bound from the ExportData properties in the same order as the
                        // column list; a null exportData throws inside the try and is reported as
                        // false.
                        oleCmd.Parameters.AddWithValue("@BatchName", exportData.BatchName);
                        oleCmd.Parameters.AddWithValue("@ByteChanel", exportData.ByteChannel);
                        oleCmd.Parameters.AddWithValue("@FlowData", exportData.DFlow);
                        oleCmd.Parameters.AddWithValue("@FlowAllData", exportData.DAllFlow);
                        oleCmd.Parameters.AddWithValue("@FlowTemperature", exportData.DTemperature);
                        oleCmd.Parameters.AddWithValue("@FlowType", exportData.StrFlowType);
                        oleCmd.Parameters.AddWithValue("@RecordTime", exportData.dtRecordTime);
                        // The affected-row count is ignored; reaching the end of the block without
                        // an exception is what makes the method return true.
                        oleCmd.ExecuteNonQuery();
                        oleConn.Close();
                    }

                }
            }
            catch (Exception oleEx)
            {
                //关闭连接
                if (oleConn != null)
                {
                    lock (oleConn)
                    {
                        oleConn.Close();
                    }
                }
                Common_LogHelper.WriteLine("Database：" + oleEx.Message);
                return false;
            }

            return true;
        }


        /// <summary>
        /// 查询已经存储的日志批次
        /// </summary>
        /// <returns></returns>
        public static ObservableCollection<string> OffLine_SearchLogBatch()
        {
            // Lists each distinct batch name in the table. An empty table gives null, not an empty
            // collection, so callers must test for null both for no data and for failure.
            if (!CheckOffLineDB()) return null;

            SQLiteConnection oleConn = null;
            try
            {
                using (oleConn = new SQLiteConnection(OffLineDB))
                {
                    lock (oleConn)
                    {
                        oleConn.Open();
                        // GROUP BY BatchName collapses the rows to one per name; there is no ORDER
                        // BY, so the names come back in whatever order SQLite produces.
                        string strComand = "select BatchName from MFC group by BatchName";
                        SQLiteCommand oleCmd = new SQLiteCommand(oleConn);
                        oleCmd.CommandText = strComand;
                        SQLiteDataReader oleSDReader = oleCmd.ExecuteReader();
                        if (!oleSDReader.HasRows)
                        {
                            //关闭连接
                            oleSDReader.Close();
                            oleConn.Close();
                            return null;
                        }

                        ObservableCollection<string> listLogBatch = new ObservableCollection<string>();
                        while (oleSDReader.Read())
                        {
                            // Column 0 is the only selected column; a NULL BatchName becomes an
                            // empty string through ToString.
                            listLogBatch.Add(oleSDReader[0].ToString());
                        }
                        oleSDReader.Close();
                        oleConn.Close();

                        return listLogBatch;
                    }

                }
            }
            catch (Exception oleEx)
            {
                //关闭连接
                if (oleConn != null)
                {
                    lock (oleConn)
                    {
                        oleConn.Close();
                    }
                }
                Common_LogHelper.WriteLine("Database：" + oleEx.Message);
                return null;
            }
        }

        /// <summary>
        /// 查询已经存储的日志批次的起止时间
        /// </summary>
        /// <param name="listBatch"></param>
        /// <returns></returns>
        public static ObservableCollection<LogData> OffLine_SearchLogBatch(ObservableCollection<string> listBatch)
        {
            // For each name in listBatch, reads the earliest and latest RecordTime and adds one
            // LogData with those bounds, keeping the input order. A null listBatch throws in the
            // foreach and ends in the catch, returning null.
            if (!CheckOffLineDB()) return null;

            SQLiteConnection oleConn = null;
            try
            {
                using (oleConn = new SQLiteConnection(OffLineDB))
                {
                    lock (oleConn)
                    {
                        oleConn.Open();
                        ObservableCollection<LogData> LogCollection = new ObservableCollection<LogData>();

                        foreach (var item in listBatch)
                        {
                            // An aggregate without GROUP BY yields one row even for a name with no
                            // records; Min and Max are then NULL, their text is empty,
                            // DateTime.Parse throws, and the whole call returns null from the
                            // catch instead of a partial list.
                            string strComand = "select Min(RecordTime),Max(RecordTime) from MFC where BatchName = @BatchName ";
                            SQLiteCommand oleCmd = new SQLiteCommand(oleConn);
                            oleCmd.CommandText = strComand;
                            oleCmd.Parameters.AddWithValue("@BatchName", item ?? string.Empty);
                            SQLiteDataReader oleSDReader = oleCmd.ExecuteReader();
                            if (!oleSDReader.HasRows)
                            {
                                //关闭连接
                                oleSDReader.Close();
                                oleConn.Close();
                                return null;
                            }

                            while (oleSDReader.Read())
                            {
                                LogData logData = new LogData();
                                logData.LogName = item;
                                // Min and Max compare the stored strings, so they match the true
                                // earliest and latest times only if the RecordTime text sorts
                                // chronologically; DateTime.Parse reads that text with the current
                                // culture's rules.
                                logData.LogMinTime = DateTime.Parse(oleSDReader[0].ToString());
                                logData.LogMaxTime = DateTime.Parse(oleSDReader[1].ToString());
                                LogCollection.Add(logData);
                            }

                            // Each reader is closed before the next command runs on the same open
                            // connection.
                            oleSDReader.Close();
                        }


                        oleConn.Close();

                        return LogCollection;
                    }

                }
            }
            catch (Exception oleEx)
            {
                //关闭连接
                if (oleConn != null)
                {
                    lock (oleConn)
                    {
                        oleConn.Close();
                    }
                }
                Common_LogHelper.WriteLine("Database：" + oleEx.Message);
                return null;
            }
        }

        /// <summary>
        /// 读取指定批次数据
        /// </summary>
        /// <param name="strBatch"></param>
        /// <returns></returns>
        public static ObservableCollection<ExportData> OffLine_ExportLogByBatch(string strBatch)
        {
            // Returns each record of one batch, passing columns 1 to 7 and skipping the generated
            // id in column 0. The collection created here is returned only when rows exist; an
            // unknown batch, an unready database or a failure gives null.
            ObservableCollection<ExportData> listExportData = new ObservableCollection<ExportData>();

            if (!CheckOffLineDB()) return null;

            SQLiteConnection oleConn = null;
            try
            {
                using (oleConn = new SQLiteConnection(OffLineDB))
                {
                    lock (oleConn)
                    {
                        oleConn.Open();
                        string strSql = "select * from MFC where BatchName = @BatchName ";
                        SQLiteCommand oleCmd = new SQLiteCommand(oleConn);
                        oleCmd.CommandText = strSql;
                        oleCmd.Parameters.AddWithValue("@BatchName", strBatch ?? string.Empty);
                        SQLiteDataReader oleSDReader = oleCmd.ExecuteReader();
                        if (!oleSDReader.HasRows)
                        {
                            //关闭连接
                            oleSDReader.Close();
                            oleConn.Close();
                            return null;
                        }

                        while (oleSDReader.Read())
                        {
                            // ExportData receives BatchName, ByteChanel, FlowData, FlowAllData,
                            // FlowTemperature, FlowType and RecordTime as strings; these indexes
                            // rely on select * returning columns in CREATE TABLE order, so adding
                            // or reordering columns shifts them.
                            ExportData exportData = new ExportData(oleSDReader[1].ToString(), oleSDReader[2].ToString(), oleSDReader[3].ToString(),
                                oleSDReader[4].ToString(), oleSDReader[5].ToString(), oleSDReader[6].ToString(),
                                oleSDReader[7].ToString());
                            listExportData.Add(exportData);
                        }
                        oleSDReader.Close();
                        oleConn.Close();

                        return listExportData;
                    }

                }
            }
            catch (Exception oleEx)
            {
                //关闭连接
                if (oleConn != null)
                {
                    lock (oleConn)
                    {
                        oleConn.Close();
                    }
                }
                Common_LogHelper.WriteLine("Database：" + oleEx.Message);
                return null;
            }
        }

        /// <summary>
        /// 读取指定批次记录总数
        /// </summary>
        /// <param name="strBatch"></param>
        /// <returns></returns>
        public static int OffLine_ExportLogByBatchCount(string strBatch)
        {
            // Counts the rows of one batch. Count(*) returns one row even for an unknown name, and
            // the loop reads just that row before breaking. Failure and an unready database both
            // give 0, which looks the same as an empty batch.
            if (!CheckOffLineDB()) return 0;

            SQLiteConnection oleConn = null;
            try
            {
                using (oleConn = new SQLiteConnection(OffLineDB))
                {
                    lock (oleConn)
                    {
                        oleConn.Open();
                        string strSql = "select Count(*) from MFC where BatchName = @BatchName ";
                        SQLiteCommand oleCmd = new SQLiteCommand(oleConn);
                        oleCmd.CommandText = strSql;
                        oleCmd.Parameters.AddWithValue("@BatchName", strBatch ?? string.Empty);
                        SQLiteDataReader oleSDReader = oleCmd.ExecuteReader();
                        if (!oleSDReader.HasRows)
                        {
                            //关闭连接
                            oleSDReader.Close();
                            oleConn.Close();
                            return 0;
                        }
                        // Every path through the loop overwrites this starting value of -1.
                        int iCount = -1;
                        while (oleSDReader.Read())
                        {
                            int iValue = -1;
                            // Empty text, as from a NULL value, maps to 0, and text that does not
                            // parse as an Int32 maps to 0 as well.
                            if (string.IsNullOrEmpty(oleSDReader[0].ToString()))
                            {
                                iCount = 0;
                                break;
                            }
                            // The value is parsed twice; TryParse already holds the result in
                            // iValue, and Convert.ToInt32 sees the same text.
                            if (Int32.TryParse(oleSDReader[0].ToString(), out iValue))
                            {
                                iValue = Convert.ToInt32(oleSDReader[0].ToString());
                            }
                            else
                            {
                                iCount = 0;
                                break;
                            }

                            // For example, a batch of 250 rows gives the text 250, which is parsed
                            // to 250 and returned.
                            iCount = iValue;
                            break;
                        }
                        oleSDReader.Close();
                        oleConn.Close();

                        return iCount;
                    }

                }
            }
            catch (Exception oleEx)
            {
                //关闭连接
                if (oleConn != null)
                {
                    lock (oleConn)
                    {
                        oleConn.Close();
                    }
                }
                Common_LogHelper.WriteLine("Database：" + oleEx.Message);
                return 0;
            }
        }

        /// <summary>
        /// 分页读取每页100条数据
        /// </summary>
        /// <returns></returns>
        public static ObservableCollection<ExportData> OffLine_ExportLogByBatchByPage(string strBatch, int iIndex)
        {
            // Returns one page of at most 100 records for a batch, with iIndex as the zero-based
            // page number. A page past the end has no rows and yields null rather than an empty
            // list, so null marks both the end of the data and a failure.
            ObservableCollection<ExportData> listExportData = new ObservableCollection<ExportData>();

            if (!CheckOffLineDB()) return null;

            SQLiteConnection oleConn = null;
            try
            {
                using (oleConn = new SQLiteConnection(OffLineDB))
                {
                    lock (oleConn)
                    {
                        oleConn.Open();
                        string strSql = "select * from MFC where BatchName = @BatchName " +
                            "limit 100 offset " + (iIndex * 100).ToString() + " ;";
                        SQLiteCommand oleCmd = new SQLiteCommand(oleConn);
                        oleCmd.CommandText = strSql;
                        oleCmd.Parameters.AddWithValue("@BatchName", strBatch ?? string.Empty);
                        SQLiteDataReader oleSDReader = oleCmd.ExecuteReader();
                        if (!oleSDReader.HasRows)
                        {
                            //关闭连接
                            oleSDReader.Close();
                            oleConn.Close();
                            return null;
                        }

                        // Rows map to ExportData with the same column indexes as in
                        // OffLine_ExportLogByBatch.
                        while (oleSDReader.Read())
                        {
                            ExportData exportData = new ExportData(oleSDReader[1].ToString(), oleSDReader[2].ToString(), oleSDReader[3].ToString(),
                                oleSDReader[4].ToString(), oleSDReader[5].ToString(), oleSDReader[6].ToString(),
                                oleSDReader[7].ToString());
                            listExportData.Add(exportData);
                        }
                        oleSDReader.Close();
                        oleConn.Close();

                        return listExportData;
                    }

                }
            }
            catch (Exception oleEx)
            {
                //关闭连接
                if (oleConn != null)
                {
                    lock (oleConn)
                    {
                        oleConn.Close();
                    }
                }
                Common_LogHelper.WriteLine("Database：" + oleEx.Message);
                return null;
            }
        }

        /// <summary>
        /// 删除指定批次记录
        /// </summary>
        /// <param name="strBatchName"></param>
        /// <returns></returns>
        public static ObservableCollection<string> OffLine_RemoveLogByBatch(string strBatchName)
        {
            // Deletes every row that carries the given batch name; the statement runs when
            // ExecuteReader executes it. A DELETE returns no result rows, so the method returns
            // null once the delete has run, and it also returns null after logging any exception.
            if (!CheckOffLineDB()) return null;

            SQLiteConnection oleConn = null;
            try
            {
                using (oleConn = new SQLiteConnection(OffLineDB))
                {
                    lock (oleConn)
                    {
                        oleConn.Open();
                        string strComand = "delete from MFC where BatchName = @BatchName";
                        SQLiteCommand oleCmd = new SQLiteCommand(oleConn);
                        oleCmd.CommandText = strComand;
                        oleCmd.Parameters.AddWithValue("@BatchName", strBatchName ?? string.Empty);
                        SQLiteDataReader oleSDReader = oleCmd.ExecuteReader();
                        if (!oleSDReader.HasRows)
                        {
                            //关闭连接
                            oleSDReader.Close();
                            oleConn.Close();
                            return null;
                        }

                        ObservableCollection<string> listLogBatch = new ObservableCollection<string>();
                        while (oleSDReader.Read())
                        {
                            listLogBatch.Add(oleSDReader[0].ToString());
                        }
                        oleSDReader.Close();
                        oleConn.Close();

                        return listLogBatch;
                    }

                }
            }
            catch (Exception oleEx)
            {
                //关闭连接
                if (oleConn != null)
                {
                    lock (oleConn)
                    {
                        oleConn.Close();
                    }
                }
                Common_LogHelper.WriteLine("Database：" + oleEx.Message);
                return null;
            }
        }

    }




}
