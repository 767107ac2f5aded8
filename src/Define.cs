namespace SmartFlow
{
    /// <summary>
    /// 系统常量定义
    /// </summary>
    public static class Define
    {
        /// <summary>
        /// 93型号设备（通道默认型号）
        /// </summary>
        public const string Str_EquipmentType93 = "93";
    }

    /// <summary>
    /// 通道调度状态
    /// </summary>
    public enum SchelStatus
    {
        已停止,
        准备中,
        执行中
    }
}
