/*
 * Groups a counter, batch name, sheet name and file path into one object passed between threads.
 */
namespace SmartFlow
{
    /// <summary>
    /// 线程间参数传递Model
    /// </summary>
    class ModelForThread
    {
        public int iCount = 0;
        public string strBatch;
        public string sheetName;
        public string filePath;
    }
}
