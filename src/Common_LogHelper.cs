/*
 * Appends timestamped text to one log file in a Logs folder under the application's base
 * directory. Init_LogHelper must run first to set the shared LogFile path, since both writers use
 * it directly. Write and WriteLine take the same lock and open the file per call in append mode
 * with UTF-8. Only WriteLine catches errors.
 */
using System;
using System.IO;
using System.Text;

namespace SmartFlow
{
    /// <summary>
    ///     类名         ：Common_LogHelper
    ///     说明         ：系统日志记录
    /// </summary>
    public static class Common_LogHelper
    {
        #region 字段
        /// <summary>
        /// Empty until Init_LogHelper sets it, and neither writer checks it first.
        /// </summary>
        public static string LogFile = "";
        /// <summary>
        /// 写日志锁
        /// </summary>
        private static readonly object LogLock = new object();
        #endregion
        #region 方法

        public static void Init_LogHelper(string FileName)
        {
            string LogPath = AppDomain.CurrentDomain.BaseDirectory + "\\Logs";
            if (!Directory.Exists(LogPath))
            {
                Directory.CreateDirectory(LogPath);
            }
            // For example, FileName "run" gives BaseDirectory + "\Logs\run.txt".
            LogFile = LogPath + "\\" + FileName + ".txt";
            if (!File.Exists(LogFile))
            {
                // Close releases the handle at once, so later appends can open the file.
                FileStream f = File.Create(LogFile);
                f.Close();
            }
        }
        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="text">内容</param>
        public static void Write(string text)
        {
            //创建写入流
            //1 日志文件路径，不存在则自动创建
            //2 追加方式写入
            //3 字符编码
            lock (LogLock)
            {
                using (StreamWriter sw = new StreamWriter(LogFile, true, System.Text.Encoding.UTF8))
                {
                    // No newline is added, so consecutive Write calls run together on one line.
                    sw.Write(DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss] ") + text);
                }
            }
        }
        /// <summary>
        ///  写入日志
        /// </summary>
        /// <param name="text">内容</param>
        public static void WriteLine(string text)
        {
            // CRLF ends each entry, so the next timestamp starts a new line.
            text = text + "\r\n";
            try
            {
                // One shared lock, so appends from several threads are serialized.
                lock (LogLock)
                {
                    using (StreamWriter sw = new StreamWriter(LogFile, true, System.Text.Encoding.UTF8))
                    {
                        sw.Write(DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss] ") + text);
                    }
                }

            }
            catch (Exception ex)
            {
                // The failure is reported on the console and the entry is dropped, so the caller
                // never sees the exception.
                Console .WriteLine( "日志读写出错："+ex.Message);
            }

        }
        #endregion
    }
}
