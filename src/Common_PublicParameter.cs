namespace SmartFlow
{
    /// <summary>
    /// 公共参数
    /// </summary>
    public static class Common_PublicParameter
    {
    }
}
